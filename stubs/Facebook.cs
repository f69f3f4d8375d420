// Stand-in for the Facebook SDK (sign-in and social service): answers from an account that the host sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }
    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }

    class Result : ILoginResult, IGraphResult, IAppRequestResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }

        public static Result Of(Dictionary<string, object> d)
        {
            return new Result { ResultDictionary = d, RawResult = JsonSerializer.Serialize(d) };
        }
        public static Result Fail(string error) { return new Result { Error = error, RawResult = "", ResultDictionary = new Dictionary<string, object>() }; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken;
        public string TokenString;
    }

    public static class FB
    {
        public class Account
        {
            public string Id, Name;
            public List<KeyValuePair<string, string>> Friends = new List<KeyValuePair<string, string>>();
        }
        public class Request
        {
            public string Message, Title;
            public List<string> To;
        }

        static Account account;
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }
        public static List<Request> Requests = new List<Request>();
        public static List<Uri> Invites = new List<Uri>();

        public static void SetAccount(Account a) { account = a; }

        public static void Reset()
        {
            account = null;
            IsInitialized = IsLoggedIn = false;
            AccessToken.CurrentAccessToken = null;
            Requests.Clear();
            Invites.Clear();
        }

        public static void Init(InitDelegate onInit, HideUnityDelegate onHide = null)
        {
            IsInitialized = true;
            if (onInit != null) onInit();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> cb)
        {
            Result r;
            // With no account set, login reports a cancel without showing any dialog, and the
            // permissions are ignored; the SDK shows its login dialog.
            if (account == null) r = new Result { Cancelled = true, RawResult = "{\"cancelled\":true}", ResultDictionary = new Dictionary<string, object> { { "cancelled", true } } };
            else
            {
                IsLoggedIn = true;
                AccessToken.CurrentAccessToken = new AccessToken { TokenString = Guid.NewGuid().ToString("N") };
                r = Result.Of(new Dictionary<string, object> { { "access_token", AccessToken.CurrentAccessToken.TokenString }, { "user_id", account.Id } });
            }
            if (cb != null) cb(r);
        }

        public static void LogOut()
        {
            IsLoggedIn = false;
            AccessToken.CurrentAccessToken = null;
        }

        static Dictionary<string, object> User(string id, string name)
        {
            return new Dictionary<string, object> { { "id", id }, { "name", name } };
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> cb, IDictionary<string, string> formData = null)
        {
            Result r;
            // Only /me and /me/friends are answered, and method and formData are ignored; the SDK
            // sends any Graph query.
            if (!IsLoggedIn || account == null) r = Result.Fail("Not logged in");
            else if (query == "/me") r = Result.Of(User(account.Id, account.Name));
            else if (query == "/me/friends")
                r = Result.Of(new Dictionary<string, object> { { "data", account.Friends.Select(f => (object)User(f.Key, f.Value)).ToList() } });
            else r = Result.Fail("Unsupported query " + query);
            if (cb != null) cb(r);
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
            int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> cb)
        {
            // Filters, excludeIds, maxRecipients and data are ignored and no dialog opens; the
            // request is only recorded in Requests.
            var req = new Request { Message = message, Title = title, To = to == null ? new List<string>() : to.ToList() };
            Requests.Add(req);
            if (cb != null) cb(Result.Of(new Dictionary<string, object> { { "request", Guid.NewGuid().ToString("N") }, { "to", req.To } }));
        }

        public static class Mobile
        {
            /// <summary>
            /// The preview image is ignored and no invite dialog opens; the link is only added to
            /// Invites.
            /// </summary>
            public static void AppInvite(Uri appLink, Uri previewImage = null) { Invites.Add(appLink); }
        }
    }
}
