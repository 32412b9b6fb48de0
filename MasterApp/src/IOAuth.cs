/*
 * Declares OAuth operations: fetching a token through request, authorization, access and callback
 * URLs, storing consumer and token credentials, and building authorization headers.
 */
using System;
using System.Threading.Tasks;

namespace MasterApp
{
    public interface IOAuth
    {
        Task<string> getToken(String key, String secret, String request_url, String auth_url, String access_url, String callback_url);

        String GenerateAuthzHeader(String uri, String method);
        void setParameters(String consumer_key, String consumer_secret, String token, String token_secret);
        Token GetRequestToken(String uri, String method, String verifier);
    }
}
