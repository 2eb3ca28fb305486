/*
 * Resolves attachment ids to link strings by sending attachment requests through the shared client
 * and caching each request by id. A subclass supplies the request through GetAttachmentsRequest
 * and calls ResolveLink. A resolved link is returned at once, a pending request younger than 30
 * seconds only gets the new callback, and an older one is replaced by a fresh request. RemoveLink
 * drops an entry so the next call fetches again.
 */
using System;
using System.Collections.Generic;
using Welralin.CommonUi;
using Sitana.Framework.Ui.Views;
using EvroMex;
using EvroMex.MessagesSend;

namespace Welralin.FenveTec.Logic
{
    public abstract class LinkResolveProcessor
    {
        protected abstract AttachmentRequest GetAttachmentsRequest(int bosAttachmentId, int parentId);

        /// <summary>
        /// Keyed by attachment id; holds both resolved and still pending requests.
        /// </summary>
        Dictionary<int, LinkResolveRequest> _resolvedLinks = new Dictionary<int, LinkResolveRequest>();

        protected void ResolveLink(int attachementId, int parentId, LinkResolvedDelegate onResolved)
        {
            LinkResolveRequest linkResolveRequest;

            // A request created 10 seconds ago with no link just takes the new callback; one
            // created 31 seconds ago is discarded and sent again.
            if (_resolvedLinks.TryGetValue(attachementId, out linkResolveRequest))
            {
                if (linkResolveRequest.ResolvedLink != null)
                {
                    onResolved(linkResolveRequest.ResolvedLink);
                    return;
                }

                if ((DateTime.Now - linkResolveRequest.CreationTime) > TimeSpan.FromSeconds(30))
                {
                    AttachmentRequest request = GetAttachmentsRequest(attachementId, parentId);

                    _resolvedLinks.Remove(attachementId);

                    linkResolveRequest = new LinkResolveRequest(request);
                    linkResolveRequest.UpdateListener(onResolved);
                    _resolvedLinks.Add(attachementId, linkResolveRequest);

                    linkResolveRequest.Run();
                }
                else
                {
                    // UpdateListener replaces the callback, so only the latest caller for this id
                    // is notified when the reply arrives.
                    linkResolveRequest.UpdateListener(onResolved);
                }
            }
            else
            {
                AttachmentRequest request = GetAttachmentsRequest(attachementId, parentId);

                _resolvedLinks.Remove(attachementId);

                linkResolveRequest = new LinkResolveRequest(request);
                linkResolveRequest.UpdateListener(onResolved);
                _resolvedLinks.Add(attachementId, linkResolveRequest);

                linkResolveRequest.Run();
            }
        }

        protected void RemoveLink(int linkId)
        {
            _resolvedLinks.Remove(linkId);
        }
    }

    /// <summary>
    /// Wraps one attachment request: subscribes in the constructor, sends on Run, and on the first
    /// reply unsubscribes and stores the link. An invalid reply leaves ResolvedLink null, so the
    /// cache entry keeps looking pending until it ages past 30 seconds.
    /// </summary>
    public class LinkResolveRequest
    {
        AttachmentRequest _request;

        public string ResolvedLink
        {
            get;
            private set;
        }

        public readonly DateTime CreationTime;
        LinkResolvedDelegate _onLinkResolved;

        public LinkResolveRequest(AttachmentRequest request)
        {
            CreationTime = DateTime.Now;
            _request = request;

            request.AttachmentHandler += new EventHandler<AttachmentEventArgs>(request_AttachmentHandler);
        }

        public void Run()
        {
            Services.Get<TallelioClient>().GetAttachment(_request);
        }

        void request_AttachmentHandler(object sender, AttachmentEventArgs args)
        {
            // Removal with a new delegate instance works because delegates compare equal by target
            // and method.
            _request.AttachmentHandler -= new EventHandler<AttachmentEventArgs>(request_AttachmentHandler);

            if (args.IsValid)
            {
                string link = args.Attachment.AttachmentContent;

                ResolvedLink = link;
                // Calls whichever listener UpdateListener set last.
                _onLinkResolved(link);
            }
        }

        public void UpdateListener(LinkResolvedDelegate onLinkResolved)
        {
            _onLinkResolved = onLinkResolved;
        }
    }
};
