/*
 * Two abstract bases tie CMS audit and RPC commands to a CMSType: each subclass names its CMSType
 * through RpcEnumType. RpcTypeCode then returns that enum's integer value.
 */
using com.torvinex.rpc;
using raksha;

public abstract class AbstractCMSServiceAudit<ReqType> : AbstractAuditCommand<ReqType>
	where ReqType : ProtoItem, new()
{
	public abstract com.torvinex.cms.CMSType RpcEnumType { get; }
	public override int RpcTypeCode { get { return (int)RpcEnumType; } }
	protected AbstractCMSServiceAudit() { }
}

public abstract class AbstractCMSServiceRpc<ReqType, RespType> : AbstractRpcCommand<ReqType, RespType>
	where ReqType : ProtoItem, new()
	where RespType : ProtoItem
{
	public abstract com.torvinex.cms.CMSType RpcEnumType { get; }
	public override int RpcTypeCode { get { return (int)RpcEnumType; } }
	protected AbstractCMSServiceRpc() { }
}
