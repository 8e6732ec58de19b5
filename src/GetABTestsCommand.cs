using System.Security.Cryptography;
using com.torvinex.cms;
using UnityEngine;
using com.torvinex.cms.model;

#if !NO_RAKSHA_UNITY
using ReceiveFlags = Raksha.Service.ClientService.ReceiveFlags;
#endif

public class GetAbTestsCommand : AbstractCMSServiceRpc<GetABTestsReq, GetABTestsResp>
{
	public long PlayerRegistrationDate;

	public GetAbTestsCommand()
	{
	}

	public GetABTestsResp response { get; private set; }

	protected override void PopulateRequest(GetABTestsReq req)
	{
	    req.playerRegistrationDate = PlayerRegistrationDate;
	}

	protected override void HandleResponse(GetABTestsResp resp)
	{
		this.response = resp;
	}

	public override CMSType RpcEnumType
	{
	    get { return CMSType.GetABTests; }
	}
    
}
