// Stands in for the Facebook SDK for Unity (Facebook.Unity): a local player who always signs in; the invite
// (app request) and share dialogs are cancelled, with no recipients. Each callback gets its result at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<in T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IAppRequestResult : IResult
    {
        IEnumerable<string> To { get; }
    }

    public interface IShareResult : IResult
    {
    }

    internal class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
    {
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public IEnumerable<string> To { get; set; }
    }

    public static class FB
    {
        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete) => onInitComplete();

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            IsLoggedIn = true;
            callback(new Result());
        }

        /// <summary>
        /// Answers every graph query with the local player's id and name.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback) =>
            callback(new Result
            {
                ResultDictionary = new Dictionary<string, object>
                {
                    {"id", SystemInfo.deviceUniqueIdentifier},
                    {"name", "Player"}
                }
            });

        public static void AppRequest(string message, string title = "", FacebookDelegate<IAppRequestResult> callback = null) =>
            callback?.Invoke(new Result {Cancelled = true, To = new string[0]});

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "",
            FacebookDelegate<IShareResult> callback = null) =>
            callback?.Invoke(new Result {Cancelled = true});
    }
}
