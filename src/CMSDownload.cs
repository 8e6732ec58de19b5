/*
 * Downloads one URL with retries, keeping the response in Result. Its body is exposed through
 * Bytes, which decompresses it when the URL ends in "gz". Fetch is a coroutine. It returns at once
 * if Result is already set or the URL is empty. Otherwise it tries up to settings.Attempts times
 * and waits RetrySecs before each retry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.torvinex.cms.model;
using com.torvinex.network;
using TorviNex.Logger;
using TorviNex.Linq;
using UnityEngine;

public class CMSDownload
{
    private readonly CMSManager.DownloadSettings settings;

    public CMSDownload(string url, CMSManager.DownloadSettings settings)
    {
        Url = url;
        this.settings = settings;
    }

    public IEnumerator Fetch()
    {
        int currentDownloadAttempt = 1;

        if (Result != null)
        {   //already fetched was successful
            yield break;
        }

        if (String.IsNullOrEmpty(Url))
        {
            Result = null;
            yield break;
        }

        WWW currentDownload = null;

        // With the defaults of 3 attempts and 0.1 s, a failing URL is requested three times with
        // two 0.1 s pauses. After an error Result is null, but a response whose Bytes are null
        // stays in Result.
        while (currentDownloadAttempt <= settings.Attempts)
        {
            if (currentDownloadAttempt > 1)
            {
                yield return new WaitForSeconds(settings.RetrySecs);
            }

            currentDownload = new WWW(Url);
            yield return currentDownload;
            if (Result != null)
            {   //the earlier attempt's response is replaced
                Result.Dispose();
            }
            Result = currentDownload;

            if (!string.IsNullOrEmpty(currentDownload.error))
            {
                Result = null;
                Logger.DebugCh(CMSManager.LOG_CH, "download failed", Url, currentDownload.error);
                currentDownload.Dispose();
            }
            else if (Bytes == null)
            {
                Logger.DebugCh(CMSManager.LOG_CH, "download failed", Url, "No bytes");
            }
            else
            {   //successfull download
                break;
            }

            ++currentDownloadAttempt;
        }
    }

    public WWW Result { get; private set; }
    public string Url { get; private set; }

    public byte[] Bytes
    {
        get
        {
            if (Result == null || Result.bytes == null)
            {
                return null;
            }
            // Decompression runs again on every read of this property. A failure is logged and
            // returned as null rather than thrown.
            if (Url.EndsWith("gz"))
            {
                try
                {
                    return NetworkUtils.Decompress(Result.bytes);
                }
                catch (Exception e)
                {
                    Logger.DebugCh(CMSManager.LOG_CH, "decompression failed", e.Message);
                    return null;
                }
            }
            return Result.bytes;
        }
    }
}
