/*
 * RPC service bound to the name "cmsservice". Every header hook is empty, so nothing is added to
 * outgoing batch or request headers, and each received batch or response header is accepted by
 * returning true.
 */
using com.torvinex.rpc;
using com.torvinex.cms;
using TorviNex.Logger;

public class CMSService : AbstractRpcService<BatchRequestHeader, BatchResponseHeader, RequestHeader, ResponseHeader>
{
    public override string ServiceName { get { return "cmsservice"; } }

    protected override void PopulateBatchRequestHeader(BatchRequestHeader header) { }
    protected override bool ReceivedBatchResponseHeader(BatchResponseHeader header) { return true; }
#pragma warning disable 0168
    protected override void PopulatePreRequestHeader(RequestHeader header, IAuditCommand cmd) { }

    protected override void PopulatePostRequestHeader(RequestHeader header, IAuditCommand cmd) { }
#pragma warning restore 0168
    protected override bool ReceivedResponseHeader(ResponseHeader header) { return true; }
}
