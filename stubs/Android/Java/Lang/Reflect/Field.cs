// Stand-in for the Java API: java.lang.reflect.Field.
using System.Reflection;

namespace Java.Lang.Reflect
{
    public class Field : Object
    {
        private readonly FieldInfo _field;

        internal Field(FieldInfo field) { _field = field; }

        /// <summary>Must be set before a non-public field can be written, as in Java.</summary>
        public bool Accessible { get; set; }

        public void Set(Object obj, Object value)
        {
            if (!Accessible && !_field.IsPublic)
                throw new Exception("IllegalAccessException: " + _field.Name);
            _field.SetValue(obj, value);
        }
    }
}
