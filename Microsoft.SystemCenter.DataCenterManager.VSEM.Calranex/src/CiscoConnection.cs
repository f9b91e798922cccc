/*
 * Wraps HTTP access to the switch's REST API for the cmdlets. Each call builds a URI from
 * ConnectionParams.ConnectionString plus a relative path from ApiCall, creates a fresh
 * HttpWebRequest carrying Basic credentials from ConnectionParams.Credential, and reads the
 * response. GetInstance and GetInstanceSet buffer the body, deserialize it from XML into wrapper
 * types and log the raw text, while the DELETE and POST methods return status and body as a tuple.
 * ConnectionParams, with a credential, must be set before any request, as OpenCiscoVSEMConnection
 * does; no request state is kept between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Security;
using Microsoft.SystemCenter.DataCenterManager;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    public class CiscoConnection : Microsoft.SystemCenter.DataCenterManager.Connection
    {
        public ConnectionParams ConnectionParams { get; set; }
        public ConnectionState ConnectionState { get; private set; }

        /// <summary>
        /// Builds a new NetworkCredential on each access from the stored credential, so a change to
        /// ConnectionParams takes effect on the next request.
        /// </summary>
        private System.Net.NetworkCredential NetworkCredentials
        {
            get
            {
                return new System.Net.NetworkCredential
                {
                    UserName = ConnectionParams.Credential.UserName,
                    SecurePassword = ConnectionParams.Credential.Password
                };
            }
        }

        /// <summary>
        /// checks if the remote end has the N1KV API rest based management endpoint
        /// </summary>
        public bool isApiPresent
        {
            get
            {
                // Sends a GET on the bare "api" path. An empty body counts as absent, while HTTP
                // or network failures surface as WebException from GetResponse rather than as
                // false.
                return !String.IsNullOrEmpty(SendRequest(ApiCall.API));
            }
        }

        /// <summary>
        /// Reads the whole response body as text, then closes the response stream, which releases
        /// the connection.
        /// </summary>
        public string SendRequest(string resource)
        {
            using (Stream stream = GetResource(resource))
            using (StreamReader sr = new StreamReader(stream))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Virtual; SendRequest, GetInstance and GetInstanceSet all read through it, so an override
        /// changes where every read comes from. The caller owns the returned stream and must
        /// dispose it.
        /// </summary>
        public virtual Stream GetResource(string resource)
        {
            Uri requestUri = buildRequestUri(ConnectionParams.ConnectionString, resource);
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(requestUri);

            // The cache offers these credentials only for the Basic scheme at this exact URI.
            httpRequest.Credentials = new CredentialCache
                {
                    { requestUri, "Basic", NetworkCredentials }
                };
            httpRequest.PreAuthenticate = true;

            // HttpWebRequest throws WebException for error statuses such as 401, which
            // OpenCiscoVSEMConnection turns into an access-denied error.
            return httpRequest.GetResponse().GetResponseStream();
        }

        /// <summary>
        /// Because error statuses raise WebException inside GetResponse, the returned status is
        /// only ever one that the request accepted.
        /// </summary>
        public Tuple<HttpStatusCode, string> DeleteResource(string resource)
        {
            Uri requestUri = buildRequestUri(ConnectionParams.ConnectionString, resource);
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(requestUri);

            httpRequest.Credentials = new CredentialCache
                {
                    { requestUri, "Basic", NetworkCredentials }
                };
            httpRequest.PreAuthenticate = true;
            httpRequest.Method = "DELETE";

            using (StreamReader sr = new StreamReader(httpRequest.GetResponse().GetResponseStream()))
            {
                return new Tuple<HttpStatusCode, string>(((HttpWebResponse)httpRequest.GetResponse()).StatusCode, sr.ReadToEnd());
            }
        }

        public Tuple<HttpStatusCode, string> PostResource(string resource, string contentType, string content)
        {
            Uri requestUri = buildRequestUri(ConnectionParams.ConnectionString, resource);
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(requestUri);

            httpRequest.Credentials = new CredentialCache
                {
                    { requestUri, "Basic", NetworkCredentials }
                };
            httpRequest.PreAuthenticate = true;
            httpRequest.Method = "POST";
            httpRequest.ContentType = contentType;

            // Method and ContentType must be set before the request stream is opened. Disposing
            // the writer closes the stream and completes the body before GetResponse reads the
            // reply.
            using (StreamWriter sw = new StreamWriter(httpRequest.GetRequestStream()))
            {
                sw.Write(content);
                sw.Flush();
            }

            using (StreamReader sr = new StreamReader(httpRequest.GetResponse().GetResponseStream()))
            {
                return new Tuple<HttpStatusCode, string>(((HttpWebResponse)httpRequest.GetResponse()).StatusCode, sr.ReadToEnd());
            }

        }

        public Tuple<HttpStatusCode, string> PostJSONResource(string resource, string content)
        {
            return this.PostResource(resource, "application/json", content);
        }

        public virtual T GetInstance<T>(string resource)
        {
            // The body is copied into memory so it can be deserialized, then rewound and read
            // again as text for the debug log. Example:
            // GetInstance<SystemInfo>(ApiCall.SYSTEM_INFO).
            using (MemoryStream responseStream = Utils.copyToMemoryStreamAndClose(GetResource(resource)))
            {
                XmlSerializer xs = new XmlSerializer(typeof(Instance<T>));
                var instance = (Instance<T>)xs.Deserialize(responseStream);
                // Deserialization leaves the position at the end, so without this rewind the log
                // would show an empty body.
                responseStream.Position = 0;
                DebugLog.Log(this, String.Format("Requested Resource <{0}> {{{1}}} ", resource, new StreamReader(responseStream).ReadToEnd()));
                return instance.properties;
            }
        }

        public virtual List<T> GetInstanceSet<T>(string resource)
        {
            using (MemoryStream responseStream = Utils.copyToMemoryStreamAndClose(GetResource(resource)))
            {
                XmlSerializer xs = new XmlSerializer(typeof(InstanceSet<T>));
                var instanceSet = (InstanceSet<T>)xs.Deserialize(responseStream);
                responseStream.Position = 0;
                DebugLog.Log(this, String.Format("Requested Resource <{0}> {{{1}}} ", resource, new StreamReader(responseStream).ReadToEnd()));
                // A set with no instance elements deserializes with a null array; this returns an
                // empty list rather than null.
                return instanceSet.instances == null ? new List<T>() : instanceSet.instances.Select(i => i.properties).ToList();
            }
        }

        private string BuildRequestString(string connectionUrl, string resourceUrl)
        {
            var uri = buildRequestUri(connectionUrl, resourceUrl);
            return uri.ToString();
        }

        private Uri buildRequestUri(string connectionUrl, string resourceUrl)
        {
            Uri requestUri = new Uri(connectionUrl + "/" + resourceUrl);
            return requestUri;
        }

        public void Close()
        {
            // Only the state changes; no request is sent to the switch.
            ConnectionState = ConnectionState.Disconnected;
        }
    }
}
