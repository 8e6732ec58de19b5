/*
 * Status values for a CMS RPC result, with NA as the zero value.
 */
using raksha;

namespace com.torvinex.cms {
    public enum CMSRpcStatus {
        NA = 0,
        OK = 1,
        ERROR = 2,
    }
}
