/*
 * Builds unsent RequestHandlerQuery objects for the alerts cloud API, one public method per
 * endpoint. Each method hands a URL-building lambda to InternalPrepareRequest. That method
 * evaluates the lambda immediately against the connection's CloudAddress, then sets Basic
 * authorization, a JSON Accept header, the HTTP method and decompression, and reports the URL
 * through the connection's SendServiceMsg. Callers write any body and send the query themselves.
 * The static constructor fills the method-name table and the Basic prefix before any instance can
 * use them.
 */
using ElteVex.RequestHandler;
using Sitana.Framework.Diagnostics;
using System;
using System.Collections.Generic;
using System.Net;

namespace AlertsModule.Factories
{
    public class AlertsRequestFactory
    {
        /// <summary>
        /// Private to the factory; RequestOperationsString maps each member to its HTTP method
        /// text.
        /// </summary>
        enum RequestOperations
        {
            GET,
            PUT,
            POST,
            DELETE
        }

        /// <summary>
        /// Path segments appended directly after CloudAddress. They are public, so callers such as
        /// UserRequestProvider can pass LabelUser along when writing request bodies.
        /// </summary>
        public static readonly string LabelAlertDefinition = "alertdefinition";
        public static readonly string LabelAlertEvent = "alertevent";
        public static readonly string LabelToken = "token";
        public static readonly string LabelUser = "user";
        public static readonly string LabelNewEmail = "new_email";
        public static readonly string LabelNewPhoneno = "new_phoneno";
        public static readonly string LabelNewPhonenoToken = "new_phoneno_token";
        public static readonly string LabelNewEmailTokenResend = "new_email_token_resend";
        public static readonly string LabelNewPhonenoTokenResend = "new_phoneno_token_resend";
        public static readonly string LabelRegisterMobile = "register_mobile";

        /// <summary>
        /// Set only in the static constructor. Every RequestOperations value needs an entry, or the
        /// lookup in InternalPrepareRequest would throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<RequestOperations, string> RequestOperationsString;
        static readonly string LabelBasic;

        /// <summary>
        /// Supplies the base address, the stored authorization token and the log sink for every
        /// query this instance builds.
        /// </summary>
        IAlertsConnection _activeConnection;

        public AlertsRequestFactory(IAlertsConnection Connection)
        {
            _activeConnection = Connection;
        }

        #region AlertDefinition
        #region Delete
        /// <summary>
        /// DELETE on alertdefinition/{Id}; for example, Id 42 gives CloudAddress +
        /// "alertdefinition/42". No separator is inserted before the label, so CloudAddress must
        /// already end with one.
        /// </summary>
        public RequestHandlerQuery DeleteAlertDefinitonById(int Id)
        {
            string extendQuery = $"/{Id}";

            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.DELETE,
                () => _activeConnection.CloudAddress
                + LabelAlertDefinition + extendQuery
                );

            return squery;
        }
        #endregion

        #region Modify
        /// <summary>
        /// PUT to the same per-Id URL as delete. The caller writes the changed definition as the
        /// body of the returned query.
        /// </summary>
        public RequestHandlerQuery ModifyAlertDefinition(int Id)
        {
            string extendQuery = $"/{Id}";

            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.PUT,
                () => _activeConnection.CloudAddress
                + LabelAlertDefinition + extendQuery
                );

            return squery;
        }
        #endregion
        #region Create
        /// <summary>
        /// POST to the collection URL, with no Id in the path.
        /// </summary>
        public RequestHandlerQuery CreateAlertDefinition()
        {
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.POST,
                () => _activeConnection.CloudAddress
                + LabelAlertDefinition
                );

            return squery;
        }
        #endregion

        #region Get
        /// <summary>
        /// Lists definitions without any paging parameters.
        /// </summary>
        public RequestHandlerQuery GetAlertDefinition()
        {
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.GET,
                () => _activeConnection.CloudAddress
                + LabelAlertDefinition
                );

            return squery;
        }

        /// <summary>
        /// Count becomes limit and Offset becomes offset, in that order in the query string; for
        /// example, (20, 40) gives alertdefinition?offset=40&amp;limit=20. Neither value is
        /// checked, so negative numbers pass through unchanged.
        /// </summary>
        public RequestHandlerQuery GetAlertDefinition(int Count, int Offset = 0)
        {
            string extendQuery = $"?offset={Offset}&limit={Count}";
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.GET,
                () => _activeConnection.CloudAddress
                + LabelAlertDefinition + extendQuery
                );

            return squery;
        }

        /// <summary>
        /// GET for one definition, with the same path shape as delete and modify.
        /// </summary>
        public RequestHandlerQuery GetAlertDefinitionById(int Id) 
        {
            string extendQuery = $"/{Id}";

            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.GET,
                ()=> _activeConnection.CloudAddress
                + LabelAlertDefinition + extendQuery
                );

            return squery;
        }
        #endregion
        #endregion

        #region AlertEvent
        #region Get
        /// <summary>
        /// Paged event list, built like the paged GetAlertDefinition but with alertevent as the
        /// path.
        /// </summary>
        public RequestHandlerQuery GetAlertEvents(int Count, int Offset = 0)
        {
            string extendQuery = $"?offset={Offset}&limit={Count}";
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.GET,
                () => _activeConnection.CloudAddress
                + LabelAlertEvent + extendQuery
                );

            return squery;
        }

        public RequestHandlerQuery GetAlertEvents()
        {
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.GET,
                () => _activeConnection.CloudAddress
                + LabelAlertEvent
                );

            return squery;
        }
        #endregion
        #endregion

        #region Token
        /// <summary>
        /// The only request that does not use the connection's stored token. The string passed in
        /// becomes the Basic credential and is used as already encoded.
        /// </summary>
        public RequestHandlerQuery GetCloudToken(string EncodeAuthorizationString)
        {
            RequestHandlerQuery squery = InternalPrepareRequest(EncodeAuthorizationString, RequestOperations.POST,
                () => _activeConnection.CloudAddress
                + LabelToken
                );

            return squery;
        }
        #endregion

        #region User
        #region Get
        /// <summary>
        /// User endpoints share the user segment. The sub-operations below append "/" and their own
        /// label, giving paths such as user/new_email.
        /// </summary>
        public RequestHandlerQuery GetUser()
        {
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.GET,
                () => _activeConnection.CloudAddress
                + LabelUser
                );

            return squery;
        }
        #endregion

        #region Modify
        /// <summary>
        /// PUT on the plain user path; the caller writes the body.
        /// </summary>
        public RequestHandlerQuery ModifyUser()
        {
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.PUT,
                () => _activeConnection.CloudAddress
                + LabelUser
                );

            return squery;
        }

        public RequestHandlerQuery ModifyUserEmail()
        {
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.PUT,
                () => _activeConnection.CloudAddress
                + LabelUser + "/"
                + LabelNewEmail
                );

            return squery;
        }

        public RequestHandlerQuery ModifyUserPhoneno()
        {
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.PUT,
                () => _activeConnection.CloudAddress
                + LabelUser + "/"
                + LabelNewPhoneno
                );

            return squery;
        }

        /// <summary>
        /// The two resend endpoints differ only in their final segment.
        /// </summary>
        public RequestHandlerQuery ResendConfirmUserEmail()
        {
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.PUT,
                () => _activeConnection.CloudAddress
                + LabelUser + "/"
                + LabelNewEmailTokenResend
                );

            return squery;
        }

        public RequestHandlerQuery ResendConfirmUserPhone()
        {
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.PUT,
                () => _activeConnection.CloudAddress
                + LabelUser + "/"
                + LabelNewPhonenoTokenResend
                );

            return squery;
        }

        public RequestHandlerQuery ConfirmUserPhone()
        {
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.PUT,
                () => _activeConnection.CloudAddress
                + LabelUser + "/"
                + LabelNewPhonenoToken
                );

            return squery;
        }

        public RequestHandlerQuery RegisterMobile()
        {
            RequestHandlerQuery squery = InternalPrepareRequest(RequestOperations.PUT,
                () => _activeConnection.CloudAddress
                + LabelUser + "/"
                + LabelRegisterMobile
                );

            return squery;
        }

        #endregion
        #endregion

        #region Create by _activeConnection
        /// <summary>
        /// Default path: authorizes with the connection's EncodeCloudAuthorizationToken, read when
        /// the request is built. A token that changes later does not alter queries already created.
        /// </summary>
        RequestHandlerQuery InternalPrepareRequest(RequestOperations Operation, Func<string> PrepareQuery)
        {
            return InternalPrepareRequest(_activeConnection.EncodeCloudAuthorizationToken, Operation, PrepareQuery);
        }
        #endregion

        #region Create with Authorization Key
        /// <summary>
        /// Evaluates PrepareQuery once, right away, so the URL reflects CloudAddress at build time.
        /// The Authorization value becomes "Basic " followed by the given string, unchanged. The
        /// query is returned without being sent.
        /// </summary>
        RequestHandlerQuery InternalPrepareRequest(string Authorization, RequestOperations Operation, Func<string> PrepareQuery)
        {
            string Query = PrepareQuery();

            // The query object comes from RequestHandler.GetCompatibleQuery; this method only
            // configures it.
            RequestHandlerQuery releaseQuery = RequestHandler.GetCompatibleQuery();
            releaseQuery.Url = Query;
            releaseQuery.Authorization = LabelBasic + Authorization;
            releaseQuery.Accept = "application/json";
            releaseQuery.Method = RequestOperationsString[Operation];
            releaseQuery.SetDecompression = true;
            // Logs the full URL through the connection before returning, including any paging
            // values in the query string.
            _activeConnection.SendServiceMsg("Create request " + Query);
            return releaseQuery;
        }
        #endregion

        /// <summary>
        /// Runs before the type's first use, so the method table and LabelBasic are ready before
        /// any instance builds a request.
        /// </summary>
        static AlertsRequestFactory()
        {
            RequestOperationsString = new Dictionary<RequestOperations, string>() { { RequestOperations.GET, "GET" }, { RequestOperations.PUT, "PUT" }, { RequestOperations.POST, "POST" }, { RequestOperations.DELETE, "DELETE" } };
            LabelBasic = "Basic ";
        }
    }
}
