/*
 * Coordinates fetching CMS configs. Fetch builds one ConfigLoader per handle and sends their
 * client meta infos to the server in one GetCMSMetaInfoCommand. It then starts each loader's
 * Refresh with the server's answer and waits until none is refreshing. CMSMetaInfos is replaced on
 * each Fetch call and holds the loaders' client infos. The optional GetPlayerRegistrationDate and
 * IsNewPlayer delegates feed the meta info request, and the A/B testing helper created with the
 * manager also reads them.
 */
using System;
using System.Collections;
using TorviNex.Linq;
using raksha;
using com.torvinex.cms.model;
using com.torvinex.rpc;
using TorviNex.NetworkStatus;

public class CMSManager
{
    public const string LOG_CH = "cms";

    internal CMSService cmsService;

    public Func<long> GetPlayerRegistrationDate;
    public Func<bool> IsNewPlayer;
    public readonly CMSABTesting ABTesting;
    private Settings _settings;

    public CMSManager(CMSService cmsService, Settings settings)
    {
        this.cmsService = cmsService;
        _settings = settings;
        ABTesting = new CMSABTesting(this);
    }

    public CMSManager(CMSService cmsService)
        : this(cmsService, new Settings())
    {
    }

    private CMSMetaInfo[] _CMSMetaInfos = new CMSMetaInfo[0];

    public CMSMetaInfo[] CMSMetaInfos
    {
        get { return _CMSMetaInfos; }
    }

    public class ErrorCodes
    {
        public const int DownloadFailed = 60100;
        public const int CheckSumFailed = 60101;
        public const int FetchFailed = 60102;
        public const int PatchFailed = 60103;
        public const int UnhandledException = 60104;
    }

    public class Settings
    {
        public DownloadSettings Download = new DownloadSettings();
    }

    public class DownloadSettings
    {
        public int Attempts = 3;
        public float RetrySecs = 0.1f;
    }

    public IEnumerator Fetch(ICoroutineRunner coroutineHelper, ConfigHandleBase[] configHandle, bool applyImmediate = true,
                             Action<ConfigLoader> onReadyToApply = null,
                             Action<CMSError> onError = null,
                             Func<ConfigLoader, bool> checkShouldAccept = null)
    {
        // The array is sized to configHandle and filled by index, so loaders and CMSMetaInfos stay
        // aligned. An empty handle array still sends a request, with no entries.
        _CMSMetaInfos = new CMSMetaInfo[configHandle.Length];
        ConfigLoader[] loaders = new ConfigLoader[configHandle.Length];
        for (int i = 0; i < CMSMetaInfos.Length; ++i)
        {
            loaders[i] = new ConfigLoader(configHandle[i], _settings.Download);
            if (onError != null)
            {
                loaders[i].onError += onError;
            }
            CMSMetaInfos[i] = loaders[i].ClientInfo;
        }

        GetCMSMetaInfoCommand getMetaInfo = new GetCMSMetaInfoCommand(CMSMetaInfos);

        if (GetPlayerRegistrationDate != null)
        {
            getMetaInfo.PlayerRegistrationDate = GetPlayerRegistrationDate();
        }

        if (IsNewPlayer != null)
        {
            getMetaInfo.IsNewUser = IsNewPlayer();
        }
        yield return cmsService.ExecuteCoroutine(getMetaInfo);

        // Without a server answer no loader is refreshed and onError is not called from here; the
        // coroutine simply ends.
        if (getMetaInfo.response == null || getMetaInfo.response.serverCmsMetaInfos == null)
        {
            Logger.DebugCh(LOG_CH, "CMS Server Info Not Returned");
            yield break;
        }

        foreach (ConfigLoader l in loaders)
        {
            coroutineHelper.StartCoroutine(l.Refresh(getMetaInfo.response.serverCmsMetaInfos, applyImmediate, onReadyToApply, checkShouldAccept));
        }
        // Loaders run side by side on the supplied runner. This wait keeps Fetch from finishing
        // until every loader reports Refreshing as false.
        yield return new UnityEngine.WaitWhile(() => loaders.Exists((loader) => loader.Refreshing));
    }
}
