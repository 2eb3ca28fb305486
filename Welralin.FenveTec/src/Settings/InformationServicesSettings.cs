/*
 * Keeps a persisted list of comment ids marked as read, saving the settings whenever a new id is
 * added and restoring the list on deserialization.
 */
using System.Collections.Generic;
using Sitana.Framework.Serialization;
using Sitana.Framework.Settings;
using Sitana.Framework.Xml;

namespace Welralin.FenveTec.Settings
{
	public class InformationServicesSettings : SingletonSettings<InformationServicesSettings>, IXSerializable
	{
		public List<int> ReadCommentId = new List<int>();

		internal void AddReadCommentId(int commentId)
		{
			// A duplicate id is ignored, so Serialize runs only when the list actually changes.
			if (ReadCommentId.FindIndex(ci => ci == commentId) == -1)
			{
				ReadCommentId.Add(commentId);
				Serialize();
			}
		}

		internal bool CommentIsRead(int commentId)
		{
			return ReadCommentId.FindIndex(ci => ci == commentId) != -1;
		}

		#region IXSerializable Members

		void IXSerializable.Serialize(XNode node)
		{
			new XSerializer(node).SerializeList("ReadCommentId", ReadCommentId);
		}

		void IXSerializable.Deserialize(XNode node)
		{
			var serializer = new XSerializer(node);
			ReadCommentId = serializer.DeserializeList("ReadCommentId", 0, ReadCommentId);			
		}

		#endregion
	}
}
