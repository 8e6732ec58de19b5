/*
 * Audit command that sends a set of A/B test allocations under CMSType.AllocateABTests. The array
 * given to the constructor is stored and copied into the request's allocation field when the
 * request is populated.
 */
using raksha;
using com.torvinex.cms;
using com.torvinex.cms.model;
using com.torvinex.rpc;
using TorviNex.Logger;
using TorviNex.Linq;

public class AllocateAbTestsCommand : AbstractCMSServiceAudit<AllocateABTestAudit> {
    private ABTestUserAllocation[] allocations;

    public AllocateAbTestsCommand(ABTestUserAllocation[] allocations) {
        this.allocations = allocations;
    }

    public GetABTestsResp response { get; private set; }

    protected override void PopulateRequest(AllocateABTestAudit req) {
        req.allocation = this.allocations;
    }
    public override CMSType RpcEnumType {
        get { return CMSType.AllocateABTests; }
    }
}
