using System.Security.Cryptography;
using com.torvinex.cms;
using UnityEngine;
using com.torvinex.cms.model;

#if !NO_RAKSHA_UNITY
using ReceiveFlags = Raksha.Service.ClientService.ReceiveFlags;
#endif

public class GetCMSMetaInfoCommand : AbstractCMSServiceRpc<GetCMSMetaInfoReq, GetCMSMetaInfoResp>
{
    private CMSMetaInfo[] clientCmsInfo;
	public long PlayerRegistrationDate;
	public bool? IsNewUser;

	public GetCMSMetaInfoCommand(CMSMetaInfo[] clientCmsInfo)
	{
		this.clientCmsInfo = clientCmsInfo;
	}

	public GetCMSMetaInfoResp response { get; private set; }

	protected override void PopulateRequest(GetCMSMetaInfoReq req)
	{
		req.clientCmsMetaInfos = clientCmsInfo;
		req.playerRegistrationDate = PlayerRegistrationDate;
		req.isNewUser = IsNewUser == null ? null : new BoxedBoolean {value = (bool)IsNewUser};
	}

	protected override void HandleResponse(GetCMSMetaInfoResp resp)
	{
		foreach (var info in resp.serverCmsMetaInfos)
		{
			Logger.DebugCh("cms", "CMS Meta Info Received:", info.type, "server version", info.version
                , "url", info.contentUrl, "patch", info.patchUrl, "checksum", info.checksum);
		}
		
		this.response = resp;
	}

	public override CMSType RpcEnumType
	{
	    get { return CMSType.GetCMSMetaInfo; }
	}


    
}
