/*
 * Keeps one config handle's data in step with the server. Refresh picks the server entry whose
 * type matches the handle's Name, and when version or checksum differ it runs DoFetch, which tries
 * a binary patch and falls back to a full download. Downloaded bytes are checked against the
 * server checksum and held in pendingCMS, the state shared by Download, SaveCache and Apply.
 * Refresh then lets the caller reject them, saves them, and applies them now or leaves Apply to
 * the caller. Errors go through HandleError, to onError when set, otherwise to the log.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using com.torvinex.cms.model;
using TorviNex.Linq;
using UnityEngine;
using TorviNex.Logger;
using ICSharpCode.SharpZipLib.Zip;
using BsDiff;

public class ConfigLoader
{
    private ConfigHandleBase _configHandle;
    private CMSManager.DownloadSettings _settings;
    /// <summary>
    /// Bytes that passed the checksum and await Apply; null means nothing is pending.
    /// </summary>
    private byte[] pendingCMS;

    internal Action<CMSError> onError;

    public ConfigLoader(ConfigHandleBase configHandle, CMSManager.DownloadSettings settings)
    {
        this._configHandle = configHandle;
        this._settings = settings;

		ClientInfo = new CMSMetaInfo();
	    Refreshing = false;
        
		// Fills ClientInfo from the handle so the first Refresh compares against what is already
		// loaded.
		ReloadClientInfo();
    }

	private void ReloadClientInfo()
	{
		ClientInfo.type = _configHandle.Name;
		ClientInfo.version = _configHandle.Version;
	    ClientInfo.variant = _configHandle.PreferredVariant;
		ClientInfo.checksum = _configHandle.Checksum;
    }

	public CMSMetaInfo ClientInfo { get; private set; }
    public CMSMetaInfo ServerInfo { get; private set; }
    public bool Refreshing { get; private set; }


    internal IEnumerator Refresh(CMSMetaInfo[] serverInfos, bool applyImmediate = true
        , Action<ConfigLoader> onReadyToApply = null, Func<ConfigLoader, bool> checkShouldAccept = null)
    {
        // ServerInfo is kept for the later download and for Apply's final checksum check; a lookup
        // with no matching type leaves it null.
        this.ServerInfo = serverInfos.Find(info => info.type == _configHandle.Name);

        // No entry for this type, or an entry matching both version and checksum, ends the refresh
        // without fetching; an entry with the same version but a new checksum still fetches.
        if (ServerInfo == null)
        {
            Logger.DebugCh("cms", "CMS Server Info Missing", _configHandle.Name, ClientInfo.version);
            yield break; 
        }
        else if (ServerInfo.version == ClientInfo.version
            && ServerInfo.checksum == ClientInfo.checksum)
		{
			Logger.DebugCh("cms", "CMS Version Current", _configHandle.Name, ClientInfo.version);
		    yield break;
		}

		Logger.DebugCh("cms", "Fetching CMS Version", _configHandle.Name
            , "localVersion", ClientInfo.version, "serverVersion", ServerInfo.version
            , "localCheckSum", ClientInfo.checksum, "serverCheckSum", ServerInfo.checksum);

        // Refreshing stays true across the yields of the fetch, and the finally block resets it
        // when the try block ends, normally or by an exception.
        Refreshing = true;
        try
        {
            yield return DoFetch();
            Logger.DebugCh("cms", "CMS Fetch Complete");
      
            // Bytes that passed the checksum are dropped when checkShouldAccept answers false.
            if (pendingCMS != null && checkShouldAccept != null && !checkShouldAccept(this))
            {
                Logger.DebugCh("cms", "CMS Not Accepted", _configHandle.Name);
                pendingCMS = null;
            }

            if (pendingCMS != null)
            {
                try
                {
                    // Saving comes before onReadyToApply and Apply, so once it succeeds the
                    // accepted bytes stay cached even if the callback or Apply then throws.
                    SaveCache();

                    if (onReadyToApply != null)
                    {
                        onReadyToApply(this);
                    }

                    // With applyImmediate false the bytes stay in pendingCMS until the caller
                    // calls Apply.
                    if (applyImmediate)
                    {
                        Apply();
                    }
                }
                catch (Exception e)
                {
                    // A failure in save, the callback or apply is reported as UnhandledException and
                    // does not end the coroutine.
                    HandleError(new CMSError(CMSManager.ErrorCodes.UnhandledException, _configHandle.Name + " " + e.Message));
                }
            }
            
        }
        finally
        {
            Logger.DebugCh("cms", "CMS Fetch Finished");
            Refreshing = false;
        }


    }

    private IEnumerator DoFetch()
    {

        // A non-empty patchUrl selects the patch path first.
        bool patch  = !string.IsNullOrEmpty(ServerInfo.patchUrl);

        yield return Download(patch);

        //failed patch?
        if (pendingCMS == null && patch)
        {
            yield return Download(false);
        }
        


    }

    private IEnumerator Download(bool patch)
    {
        // The currently loaded data is the base that a patch is applied to.
        byte[] configBytes = _configHandle.DataBytes();

        if (patch)
        {
            // With no local bytes there is nothing to patch against, so it returns without setting
            // pendingCMS and DoFetch falls back.
            if (configBytes == null || configBytes.Length == 0)
            {
                Logger.WarnCh("cms", CMSManager.ErrorCodes.PatchFailed, "No existing config bytes cannot patch");
                yield break;
            }
        }

        var download = new CMSDownload(patch ? ServerInfo.patchUrl : ServerInfo.contentUrl, _settings);
        yield return download.Fetch();

        byte[] bytes = download.Bytes;

        if (bytes == null)
        {
            HandleError(new CMSError(CMSManager.ErrorCodes.DownloadFailed, "No bytes downloaded " + _configHandle.Name + " " + download.Url));
            yield break;
        }

        if (patch)
        {
            // On failure BinaryPatch has already reported PatchFailed, so here it only returns.
            bytes = BinaryPatch(configBytes, bytes);

            if (bytes == null)
            {
                yield break;
            }
        }

        // The hash is taken of the final bytes, the patched result on the patch path, so a patch
        // producing the wrong content fails here.
        string downloadedHash = ChecksumCalculator.Calc(bytes);

        if (downloadedHash != ServerInfo.checksum)
        {
            HandleError(new CMSError(CMSManager.ErrorCodes.CheckSumFailed, "Checksum invalid " + _configHandle.Name + " " + downloadedHash + "Expecting " + ServerInfo.checksum + " patching " + patch));
            yield break;
        }

        // Only bytes that passed every check reach pendingCMS.
        pendingCMS = bytes;

    }


    private byte[] BinaryPatch(byte[] dataBytes, byte[] patchBytes)
    {

        using (var origStream = new MemoryStream(dataBytes))
        {
            using (var outStream = new MemoryStream())
            {
                try
                {
                    // The lambda gives a fresh stream over patchBytes on each call.
                    BinaryPatchUtility.Apply(origStream, () => { return new MemoryStream(patchBytes); }, outStream);

                    origStream.Close();

                    return outStream.ToArray();
                }
                catch (Exception e)
                {
                    HandleError(new CMSError(CMSManager.ErrorCodes.PatchFailed, "Patch failed " + _configHandle.Name + " " + e.Message));
                    return null;
                }
        
            }
        }
    }

    /// <summary>
    /// Persists pendingCMS through the handle without applying it, then logs the handle's Checksum.
    /// </summary>
    private void SaveCache()
    {
        if (pendingCMS != null)
        {
            _configHandle.Save(pendingCMS);
            Logger.InfoCh("cms", "checksum", _configHandle.Checksum);
        }
    }

    /// <summary>
    /// Sets the pending bytes on the handle, refreshes ClientInfo from it and checks the handle's
    /// checksum against the one from the last Refresh; pendingCMS is cleared either way, so a
    /// second call does nothing.
    /// </summary>
    public void Apply()
    {
        if (pendingCMS != null)
        {
            _configHandle.Set(pendingCMS);
            ReloadClientInfo();

            if (_configHandle.Checksum != ServerInfo.checksum)
            {
                HandleError(new CMSError(CMSManager.ErrorCodes.CheckSumFailed, "Checksum post apply not correct " + _configHandle.Name));
            }
            else
            {
                Logger.InfoCh("cms", "New CMS Applied", _configHandle.Name, _configHandle.Version, _configHandle.Checksum);
            }

            pendingCMS = null;
        }
    }
    
    /// <summary>
    /// An error goes to onError alone when it is set, otherwise it is logged on the cms channel.
    /// </summary>
    private void HandleError(CMSError error)
    {
        if (onError != null)
        {
            onError(error);
        }
        else
        {
            Logger.ErrorCh("cms", error.Code, error.Message);
        }
    }
}
