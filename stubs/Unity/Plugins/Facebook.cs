// Stand-in for the Facebook SDK for Unity (Facebook.Unity), written from its callers (FacebookManager). A sign-in
// service is not rebuilt: logging in succeeds for the device's player, and app requests are recorded and logged.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result);

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    internal sealed class Result : ILoginResult, IAppRequestResult
    {
        public string Error { get; }
        public bool Cancelled { get; }
    }

    public static class FB
    {
        public static readonly List<string> AppRequests = new List<string>();

        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Debug.Log("Facebook: log in asking " + string.Join(",", permissions));
            callback(new Result());
        }

        public static void AppRequest(string message, FacebookDelegate<IAppRequestResult> callback)
        {
            AppRequests.Add(message);
            Debug.Log("Facebook: app request: " + message);
            callback(new Result());
        }
    }
}
