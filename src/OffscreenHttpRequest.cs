/*
 * Sends one HTTP request asynchronously and reports the outcome through a completion callback.
 * Request builds the HttpWebRequest, takes credentials from the URI's user info, and starts either
 * the response or, when there is a body, the request stream. onRequestBodyRequired writes the
 * body, with line endings made CRLF, UTF-8 Base64 encoded and passed through LZW.Encode, then
 * starts the response. onResponseReady reverses that chain into ResponseBody and stores the status
 * and headers. Both callbacks fill properties on the same instance that is then handed to the done
 * action.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System;
using System.Text;
using System.IO;
using System.Net;
using UnityEngine;
using System.Security.Authentication;

internal sealed class OffscreenHttpRequest
{
    /// <summary>
    /// Created in Request and read by both asynchronous callbacks.
    /// </summary>
    private HttpWebRequest m_request;
    /// <summary>
    /// Called at the end of onResponseReady, or from onRequestBodyRequired when writing the body
    /// throws, so both the success and failure paths reach it.
    /// </summary>
    private Action<OffscreenHttpRequest> m_onDoneAction;

    private OffscreenHttpRequest()
    {
    }

    internal string RequestBody
    {
        get;
        private set;
    }

    internal string Method
    {
        get;
        private set;
    }

    /// <summary>
    /// Stays null when retrieving or decoding the response fails.
    /// </summary>
    internal string ResponseBody
    {
        get;
        set;
    }

    /// <summary>
    /// Keeps its default value of 0 when a failure carries no HTTP response.
    /// </summary>
    internal HttpStatusCode Status
    {
        get;
        set;
    }

    internal WebHeaderCollection ResponseHeaders
    {
        get;
        private set;
    }

    internal object ProcessedResponseBody
    {
        get;
        set;
    }

    /// <summary>
    /// Returns as soon as the asynchronous operation has started; results arrive through
    /// onDoneAction. A null or empty body sends no body and no content type.
    /// </summary>
    internal static OffscreenHttpRequest Request(Uri uri, string method, string body, Action<OffscreenHttpRequest> onDoneAction)
    {
        var ret = new OffscreenHttpRequest()
        {
            Method = method,
            RequestBody = body,
            ResponseBody = null,
            ResponseHeaders = null,
        };
        // For a URI that does not produce an HttpWebRequest, the cast yields null and the next
        // line throws.
        ret.m_request = WebRequest.Create(uri) as HttpWebRequest;
        ret.m_request.Method = ret.Method;
        ret.m_request.UseDefaultCredentials = true;
        ret.m_request.PreAuthenticate = true;
        ret.m_request.Headers[HttpRequestHeader.AcceptLanguage] = "en-US";
        // For example, "user:pass@host" becomes the credential ("user", "pass"). Without a colon,
        // default credentials stay in use. Only the first two segments are used, so a password
        // containing a colon is cut at that colon.
        if (!string.IsNullOrEmpty(uri.UserInfo))
        {
            var ss = uri.UserInfo.Split(':');
            if (ss.Length > 1)
            {
                ret.m_request.Credentials = new NetworkCredential(ss[0], ss[1]);
            }
        }

        // Set before either Begin call, so the callbacks can already use it when they run.
        ret.m_onDoneAction = onDoneAction;
        if (!string.IsNullOrEmpty(body))
        {
            ret.m_request.ContentType = "application/x-www-form-urlencoded";
        }
        
        if (string.IsNullOrEmpty(body))
        {
            ret.m_request.BeginGetResponse(ret.onResponseReady, null);
        }
        else
        {
            ret.m_request.BeginGetRequestStream(ret.onRequestBodyRequired, null);
        }

        return ret;
    }

    private void onRequestBodyRequired(IAsyncResult res)
    {
        try
        {
            var reqStream = this.m_request.EndGetRequestStream(res);
            using (var writer = new BinaryWriter(reqStream))
            {
                // Example: "a\r\nb\nc" first becomes "a\nb\nc" and then "a\r\nb\r\nc". Collapsing
                // to "\n" first keeps an existing "\r\n" from turning into "\r\r\n".
                RequestBody = RequestBody.Replace("\r\n", "\n").Replace("\n", "\r\n");
                // onResponseReady expects the reply in the matching form, which it passes to
                // LZW.Decode and then Base64Decode.
                var txtb64 = LZW.Encode(Base64Encode(RequestBody), null);
                writer.Write(txtb64);
                // This static property affects certificate validation for every later request in
                // the process, not just this one.
                ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
                writer.Close();
            }
            // The response is requested only after the using block has closed the request stream.
            this.m_request.BeginGetResponse(this.onResponseReady, null);
        }
        catch (Exception e)
        {
            Debug.Log("AsyncHttp: Response retrieval failed: [" + e.GetType() + "] " + e.Message);
            if (e is WebException)
            {
                var resp = (e as WebException).Response;
                if (resp is HttpWebResponse)
                {
                    Status = (resp as HttpWebResponse).StatusCode;
                }
            }
            // Logs each inner exception down the chain; the self-reference check stops the loop
            // from repeating the same exception.
            while (e.InnerException != null && e.InnerException != e)
            {
                e = e.InnerException;
                Debug.Log("AsyncHttp: ..InnerException: [" + e.GetType() + "] " + e.Message);
            }
            if (m_onDoneAction != null)
            {
                this.m_onDoneAction(this);
            }
        }
    }
    /// <summary>
    /// Copies the stream in 1024-byte chunks until Read returns 0. On any exception it returns
    /// null, and that null is then passed to LZW.Decode.
    /// </summary>
    private byte[] ReadBinaryStreamFull(Stream input)
    {
        try
        {
            int streamLength = 1024;
            Byte[] buffer = new Byte[streamLength];
            // Read bytes into buffer
            using (MemoryStream ms = new MemoryStream())
            {
                int readBytes;
                while ((readBytes = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, readBytes);
                }
                return ms.ToArray();
            }
        }
        catch (Exception e)
        {
            Debug.Log("ReadBinaryStreamFull failed: [" + e.GetType() + "] " + e.Message);
        }
        return null;
    }
    private void onResponseReady(IAsyncResult res)
    {
        try
        {
            using (var resp = this.m_request.EndGetResponse(res) as HttpWebResponse)
            {
                // Status is set before decoding, so it is kept even if decoding throws;
                // ResponseHeaders, set last, then stays null.
                Status = resp.StatusCode;
                var responseStream = resp.GetResponseStream();
                var input = ReadBinaryStreamFull(responseStream);
                ResponseBody = Base64Decode(LZW.Decode(input));
                ResponseHeaders = resp.Headers;
            }
        }
        catch (Exception e)
        {
            Debug.Log("AsyncHttp: Response retrieval failed: [" + e.GetType() + "] " + e.Message);
            if (e is WebException)
            {
                var resp = (e as WebException).Response;
                if (resp is HttpWebResponse)
                {
                    Status = (resp as HttpWebResponse).StatusCode;
                    // Closes the error response carried by the exception.
                    resp.Close();
                }
            }
            while (e.InnerException != null && e.InnerException != e)
            {
                e = e.InnerException;
                Debug.Log("AsyncHttp: ..InnerException: [" + e.GetType() + "] " + e.Message);
            }
        }
        // Without a completion action there is no one to report to; the response is still read
        // and closed.
        if (m_onDoneAction != null)
        {
            this.m_onDoneAction(this);
        }
    }

    /// <summary>
    /// Accepts a certificate only when no SSL policy error is reported; any error makes it return
    /// false.
    /// </summary>
    public bool AcceptAllCertifications(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }

    public static string Base64Encode(string plainText)
    {
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        return System.Convert.ToBase64String(plainTextBytes);
    }
    public static string Base64Decode(string base64EncodedData)
    {
        // Throws FormatException when the input is not valid Base64.
        var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
    }
}
