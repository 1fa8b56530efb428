/*
 * Picks the server URLs used by the app from a named endpoint, and builds a new service client on
 * every access. The EndPoint setter keeps only known names; anything else becomes null, which like
 * the empty string gives the production URLs. SetEndPoint picks the server and clears any
 * per-project base URL. SetProject stores the project, the site rights and an optional per-project
 * base URL that FieldEndpoint prefers. The nested FieldService reacts to server errors, and when
 * the endpoint is wrong it asks the default server for the project's base URL, stores it in the
 * shared static state and points itself at the new address.
 */
using System;
using System.Collections.Generic;
using Common.Models;
using Common.Utilities;
using Field.Service;
using Field.Caching;
using Xamarin.Forms;
using Common.DependencyServices;
using System.Threading.Tasks;

namespace Field.Services
{
    public class WS
    {
        /// <summary>
        /// Until SetEndPoint is called the trunknightly server is selected, so IsProduction starts
        /// out false.
        /// </summary>
        private static string _endPoint = TrunkNightlyEndPoint;

        public static int ProjectID { get; private set; }
        public static int SiteRightsID { get; private set; }

        //for normal users, production server etc.
        public static bool IsProduction => string.IsNullOrEmpty(EndPoint);
        /// <summary>
        /// Per-project base URL override; SetProject sets it, SetEndPoint clears it, and
        /// WrongEndpointHandlerAsync replaces it with the one the default server reports.
        /// </summary>
        public static string ServiceBaseUrl { get; private set; }


        public static string EndPoint
        {
            get => _endPoint;
            private set
            {
                // Names are compared after trimming; null matches no case and ends up stored as
                // null.
                var endPoint = value?.Trim();
                switch (endPoint)
                {
                    case "":
                    case TrunkNightlyEndPoint:
                    case "jrldev":
                    case "jrl":
                    case "mildev":
                    case "mil":
                    case "mvjdev":
                    case "mvj":
                    case "mdtdev":
                    case "mdt":
                    case "mfjdev":
                    case "mfj":
                    case "ensdev":
                    case "ens":
                    case "sndev":
                    case "sn":
                    case "awstest":
                    case "bimstage":
                    case "hotfix":
                    case "beta":
                    case "local":
                    case TrunkDevEndPoint:
                    case TrunkPeekEndPoint:
                    case "stable":
                        // The empty string is kept as it is; like null it makes IsProduction true
                        // and sends every URL switch to its production default.
                        _endPoint = value;
                        break;
                    default:
                        _endPoint = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Appended by CreateEndpoint to every Field service base URL.
        /// </summary>
        private const string ServicePostfix = "EntryPoints/Mobile/FieldServiceMobile.aspx";
        public const string TrunkNightlyEndPoint = "trunknightly";
        public const string TrunkDevEndPoint = "trunkdev";
        public const string TrunkPeekEndPoint = "peek";
        
        private static string DevServer => "https://dev.buildserver.example";

        /// <summary>
        /// Maps the selected endpoint to a base URL for the Field service; null, empty or unknown
        /// names give the production URL. Some entries end with a slash and some do not;
        /// CreateEndpoint makes both forms come out the same.
        /// </summary>
        public static string DefaultFieldServiceBaseUrl
        {
            get
            {
                switch (_endPoint)
                {
                    case TrunkNightlyEndPoint:
                        return DevServer + "/builds/trunknightly/public/service/";

                    case "jrldev":
                        return "http://192.168.10.92:45455/";

                    case "jrl":
                        return "http://192.168.10.92:45455/";

                    case "mildev":
                        return "http://192.168.10.90:45455/";

                    case "mil":
                        return "http://192.168.10.90:45455/";

                    case "mfjdev":
                        return "http://192.168.10.98:45455";

                    case "mfj":
                        return "http://192.168.10.98:45455";

                    case "ensdev":
                        return "http://192.168.10.77:45455/";

                    case "ens":
                        return "http://192.168.10.77:45455/";

                    case "mdtdev":
                        return "http://192.168.10.82:45455/";

                    case "mdt":
                        return "http://192.168.10.82:45455/";

                    case "mvjdev":
                        return DevServer + "/builds/DeveloperServiceConnections/mvj.aspx/";

                    case "mvj":
                        return DevServer + "/builds/DeveloperServiceConnections/mvj.aspx/";

                    case "sndev":
                        return "http://192.168.10.111:45455/";

                    case "sn":
                        return "http://192.168.10.111:45455/";

                    case "awstest":
                        return "https://fieldaws.app.example/Service/";

                    case "hotfix":
                        return DevServer + "/builds/hotfix/public/service/";

                    case "bimstage":
                        return DevServer + "/bimserver/qaprod/service/";

                    case "beta":
                        return "https://fieldbeta.app.example/service/";

                    case "local":
                        return "http://localhost:54799/";

                    case TrunkDevEndPoint:
                        return DevServer + "/builds/trunkdev/public/service/";

                    case TrunkPeekEndPoint:
                        return DevServer + "/builds/peek/public/service/";

                    case "stable":
                        return DevServer + "/builds/stable/public/service/";

                    default:
                        return "https://field.app.example/Service/";
                }
            }
        }


        /// <summary>
        /// For the developer names listed first, the project's ServiceBaseUrl is ignored and the
        /// default base URL is always used. For every other name a non-blank ServiceBaseUrl wins:
        /// with "beta" and ServiceBaseUrl "B/", the result is "B/" + ServicePostfix.
        /// </summary>
        private static string FieldEndpoint
        {
            get
            {
                switch (_endPoint)
                {
                    case "jrldev":
                    case "jrl":
                    case "mildev":
                    case "mil":
                    case "mvjdev":
                    case "mvj":
                    case "mdtdev":
                    case "mdt":
                    case "mfjdev":
                    case "mfj":
                    case "ensdev":
                    case "ens":
                    case "sndev":
                    case "sn":
                        return CreateEndpoint(DefaultFieldServiceBaseUrl);

                    default:
                        return CreateEndpoint(string.IsNullOrWhiteSpace(ServiceBaseUrl) ? DefaultFieldServiceBaseUrl : ServiceBaseUrl);
                }
            }
        }

        /// <summary>
        /// Identity service URL: dev-suffixed names and trunkdev share one dev URL, "local" uses
        /// localhost, and every other value, including trunknightly and the names without the dev
        /// suffix, uses the production URL.
        /// </summary>
        public static string IDEndpoint
        {
            get
            {
                switch (_endPoint)
                {
                    case TrunkDevEndPoint:
                    case "jrldev":
                    case "mildev":
                    case "mvjdev":
                    case "ensdev":
                    case "sndev":
                    case "mdtdev":
                    case "mfjdev":
                        return "http://id-dev.buildserver.example/id/service.aspx";

                    case "local":
                        return "http://localhost:54799/id/service.aspx";

                    default:
                        return "https://id.app.example/service.aspx";
                }
            }
        }

        /// <summary>
        /// A full BIM proxy URL per endpoint, built without CreateEndpoint and never affected by
        /// ServiceBaseUrl; names not listed, such as "awstest", fall back to production.
        /// </summary>
        private static string BimEndpoint
        {
            get
            {
                switch (_endPoint)
                {
                    case TrunkNightlyEndPoint:
                        
                        return DevServer + "/builds/trunknightly/public/service/EntryPoints/Mobile/BIMProxy.aspx";

                    case "jrldev":
                    case "jrl":
                        return "http://192.168.10.92:45455/EntryPoints/Mobile/BIMProxy.aspx";

                    case "mildev":
                    case "mil":
                        return "http://192.168.10.90:45455/EntryPoints/Mobile/BIMProxy.aspx";

                    case "mfjdev":
                    case "mfj":
                        return "http://192.168.10.98:45455/EntryPoints/Mobile/BIMProxy.aspx";

                    case "ensdev":
                    case "ens":
                        return "http://192.168.10.77:45455/EntryPoints/Mobile/BIMProxy.aspx";

                    case "mdtdev":
                    case "mdt":
                        return "http://192.168.10.82:45455/EntryPoints/Mobile/BIMProxy.aspx";

                    case "mvjdev":
                    case "mvj":
                        return "http://192.168.1.135:45455/EntryPoints/Mobile/BIMProxy.aspx";

                    case "sndev":
                    case "sn":
                        return "http://192.168.10.111:45455/EntryPoints/Mobile/BIMProxy.aspx";

                    case "bimstage":
                        return DevServer + "/bimserver/qaprod/service/BIMProxy.aspx";

                    case "beta":
                        return "https://fieldbeta.app.example/service/EntryPoints/Mobile/BIMProxy.aspx";

                    case "local":
                        return "http://localhost:54799/EntryPoints/Mobile/BIMProxy.aspx";

                    case TrunkDevEndPoint:
                        return DevServer + "/builds/trunkdev/public/service/EntryPoints/Mobile/BIMProxy.aspx";

                    case TrunkPeekEndPoint:
                        return DevServer + "/builds/peek/public/service/EntryPoints/Mobile/BIMProxy.aspx";

                    case "stable":
                        return DevServer + "/builds/stable/public/service/EntryPoints/Mobile/BIMProxy.aspx";

                    case "hotfix":
                        return DevServer + "/builds/hotfix/public/service/EntryPoints/Mobile/BIMProxy.aspx";


                    default:
                        return "https://field.app.example/Service/EntryPoints/Mobile/BIMProxy.aspx";
                }
            }
        }

        /// <summary>
        /// Only the listed dev names and "local" leave the production binary upload URL.
        /// </summary>
        public static string BinaryStoreEndpoint
        {
            get
            {
                switch (_endPoint)
                {
                    case "sndev":
                    case "mvjdev":
                    case "mdtdev":
                    case "ensdev":
                    case "jrldev":
                    case TrunkDevEndPoint:
                        return $"http://dev.buildserver.example/bimserver/service/binaryupload.aspx";

                    case "local":
                        return "http://localhost:54799/binaryupload.aspx";

                    default:
                        return $"https://bim.app.example/servicebuild/binaryupload.aspx";
                }
            }
        }


        /// <summary>
        /// Clearing ServiceBaseUrl stops a base URL found on the previous server from being reused;
        /// call SetProject afterwards to set a new one.
        /// </summary>
        public static void SetEndPoint(string endpoint)
        {
            EndPoint = endpoint;
            ServiceBaseUrl = null;
        }

        public static void SetUser(string auth)
        {
        }

        /// <summary>
        /// A null serviceBaseUrl makes FieldEndpoint fall back to DefaultFieldServiceBaseUrl.
        /// </summary>
        public static void SetProject(int projectID, int siteRightsID, string serviceBaseUrl = null)
        {
            ProjectID = projectID;
            SiteRightsID = siteRightsID;
            ServiceBaseUrl = serviceBaseUrl;
        }

        /// <summary>
        /// Adds an optional timeout in seconds: null keeps the base client's default, and 600
        /// becomes TimeoutMilis 600000.
        /// </summary>
        public class FieldServiceTimeOut : FieldService
        {
            public FieldServiceTimeOut(BasicRequestInfo requestInfo, int projectID, string serviceurl,
    int? timeOutSeconds) : base(requestInfo, projectID, serviceurl)
            {
                if (timeOutSeconds != null)
                {
                    TimeoutMilis = (int)timeOutSeconds * 1000;
                }
            }
        }
        public class FieldService : FieldServiceMobileClient
        {
            /// <summary>
            /// Set only on the lookup client created in WrongEndpointHandlerAsync, so that if the
            /// lookup fails it does not start another lookup.
            /// </summary>
            bool IgnoreWrongEndpointException;

            public FieldService(BasicRequestInfo requestInfo, int projectID, string serviceurl) : base(requestInfo, projectID, serviceurl)
            {
            }

            /// <summary>
            /// Authentication failures, given either as UnknownAuthentication or as
            /// ServerError/InvalidInput with an unrecognized-auth message, call the wrong-password
            /// handler, and "Unsupported" shows the update prompt. In every case the base handler
            /// still runs, and its return value is passed back.
            /// </summary>
            public override bool HandleServerError(string result, string msg)
            {
                if (result == "UnknownAuthentication" ||
                   ((result == "ServerError" || result == "InvalidInput") && (msg == "Unrecognized auth" || msg == "Unrecognized user/password")))
                {
                    global::Field.Views.ModulesTabbedPage.WrongPasswordHandler();
                }


                if (result == "Unsupported")
                {
                    VersionCheckBase.Instance.ShowUpdateRequired(L.T("You are currently using an unsupported version of the app. \nPlease update to the newest version."));
                }

                return base.HandleServerError(result, msg);
            }

            protected override void WrongEndpointHandler()
            {
                // Blocks the calling thread until the async handler has finished.
                WrongEndpointHandlerAsync().Wait();
            }
            protected override async Task WrongEndpointHandlerAsync()
            {
                if (IgnoreWrongEndpointException) return;

                // Asks the default server which base URL hosts this project (project ID 0 on the
                // lookup client itself). It stores that URL in the shared WS.ServiceBaseUrl, then
                // re-reads FieldEndpoint so this client moves to it unless a developer endpoint is
                // selected. The cached project list is updated in the background and not awaited.
                var defaultServiceURL = CreateEndpoint(DefaultFieldServiceBaseUrl);
                WS.ServiceBaseUrl = (await new FieldService(_requestInfo, 0, defaultServiceURL) { IgnoreWrongEndpointException = true } 
                        .GetProjectServiceBaseUrlAsync(_projectID)).Value;
                URL = FieldEndpoint;
                Task.Run(() => UserCache.Instance.ProjectListCache.UpdateProjectServiceBaseUrl(WS.ProjectID, WS.ServiceBaseUrl));
            }
        }

        /// <summary>
        /// Each access builds a new client with a fresh RequestInfo, so the current auth, project
        /// and endpoint are picked up every time.
        /// </summary>
        public static Field.Service.FieldServiceMobileClient Field => new FieldService(RequestInfo, ProjectID, FieldEndpoint);

        /// <summary>
        /// 600 seconds, that is ten minutes.
        /// </summary>
        public static Field.Service.FieldServiceMobileClient FieldSlowCall => GetFieldService(600);

        /// <summary>
        /// The BIM clients use UserData.Auth and SiteRightsID instead of RequestInfo and ProjectID.
        /// </summary>
        public static BIMProxy.ProxyClient Bim => new BIMProxy.ProxyClient(UserData.Auth, SiteRightsID, BimEndpoint);

        public static BIMProxy.SlowProxyClient BimSlowCall => new BIMProxy.SlowProxyClient(UserData.Auth, SiteRightsID, BimEndpoint);

        public static Field.Service.FieldServiceMobileClient FileStore => new FieldService(RequestInfo, ProjectID, FieldEndpoint);

        public static BinaryUploadClient BinaryUpload => new BinaryUploadClient(BinaryStoreEndpoint);

        public static Field.Service.FieldServiceMobileClient GetFieldService(string auth, int projectID, int? timeout = null)
        {
            // RequestInfo returns a new object each time, so changing Auth here affects only this
            // client.
            var requestInfo = RequestInfo;
            requestInfo.Session.Auth = auth;
            return new FieldServiceTimeOut(requestInfo, projectID, FieldEndpoint, timeout);
        }
        public static Field.Service.FieldServiceMobileClient GetFieldService(int timeOutSeconds) => new FieldServiceTimeOut(RequestInfo, ProjectID, FieldEndpoint, timeOutSeconds);

        /// <summary>
        /// Built on every access, so the local and UTC times are taken at the moment each client is
        /// created.
        /// </summary>
        public static BasicRequestInfo RequestInfo => new BasicRequestInfo
        {
            Client = new DeviceInfo
            {
                AppVersion = VersionCheckBase.AppVersion,
                LocalTime = DateTime.Now,
                UtcTime = DateTime.UtcNow,
                Build = "",
                DeviceID = DependencyServiceFactory.AppUtils.GetDeviceID(),
                DevicePlatform = Device.RuntimePlatform,
                DeviceOS = DependencyServiceFactory.AppUtils.GetOSVersion() + " " + DependencyServiceFactory.AppUtils.GetDeviceModel()
            },
            Session = new SessionRequest
            {
                Auth = UserData.Auth,
                Flags = new List<FeatureEnum> { FeatureEnum.SafetyObservations }
            }
        };

        public static async Task<FieldServiceMobileClient> GetPrintService()
        {
            // The current Field service reports the print server's base URL; that client is given
            // a 30*60 = 1800 second timeout.
            var url = (await Field.GetPrintServiceAddressAsync()).Value;
            var endpoint = CreateEndpoint(url);
            return new FieldServiceTimeOut(RequestInfo, ProjectID, endpoint, 30*60);
        }

        /// <summary>
        /// Trailing slashes and backslashes are trimmed, then one slash and the postfix are added,
        /// so "base" and "base/" both give "base/EntryPoints/Mobile/FieldServiceMobile.aspx". A
        /// null base URL throws here.
        /// </summary>
        private static string CreateEndpoint(string serviceBaseUrl) => serviceBaseUrl.TrimEnd('\\', '/') + $"/{ServicePostfix}";

    }
}
