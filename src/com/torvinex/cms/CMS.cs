/*
 * Wire messages and the RPC type enum for the CMS service: headers, the metadata exchange in which
 * the client sends its CMSMetaInfo entries and gets the server's back with A/B allocations, a
 * request and response for one config's payload and checksum, and a publish message. Every ReadKey
 * switches on the numeric field key, and every Write emits the same keys, mostly leaving out
 * fields still at their empty or zero value so the reader keeps its defaults.
 */
using System;
using System.ComponentModel;

using raksha;
using com.torvinex.model;
using com.torvinex.secure;
using com.torvinex.cms.model;

namespace com.torvinex.cms {
    /// <summary>
    /// Identifies which RPC a command performs; the command classes return GetCMSMetaInfo and
    /// GetABTests from RpcEnumType.
    /// </summary>
    public enum CMSType {
        NA = 0,
        GetCMSMetaInfo = 1,
        GetCMS = 2,
        GetABTests = 3,
        AllocateABTests = 4,
    }
    
    public class RequestHeader : ProtoItem {
        [DefaultValue("")]
        public string clientVersion = string.Empty;
        
        public RequestHeader() {}
        
        /// <summary>
        /// An unknown key is skipped, not rejected, so fields this side does not know do not break
        /// reading.
        /// </summary>
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                clientVersion = _input.ReadString();
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            if ( !String.IsNullOrEmpty(clientVersion) ) {
                _output.Write( 1, clientVersion );
            }
        }
    }
    /// <summary>
    /// ResponseHeader and BatchRequestHeader carry no fields: ReadKey skips every key and Write
    /// emits nothing.
    /// </summary>
    public class ResponseHeader : ProtoItem {
        
        public ResponseHeader() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
        }
    }
    public class BatchRequestHeader : ProtoItem {
        
        public BatchRequestHeader() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
        }
    }
    /// <summary>
    /// lastLoginTime is written only when nonzero, and authenticationTicket only when non-empty.
    /// </summary>
    public class BatchResponseHeader : ProtoItem {
        [DefaultValue(0f)]
        public ulong lastLoginTime;
        [DefaultValue("")]
        public string authenticationTicket = string.Empty;
        
        public BatchResponseHeader() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                lastLoginTime = _input.ReadUlong();
                break;
            case 2:
                authenticationTicket = _input.ReadString();
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            if ( lastLoginTime != 0 ) {
                _output.Write( 1, lastLoginTime );
            }
            if ( !String.IsNullOrEmpty(authenticationTicket) ) {
                _output.Write( 2, authenticationTicket );
            }
        }
    }
    
    public class GetCMSMetaInfoReq : ProtoItem {
        /// <summary>
        /// Starts empty and is replaced whole when key 1 is read; Write skips it only if it has
        /// been set to null.
        /// </summary>
        public CMSMetaInfo[] clientCmsMetaInfos = new CMSMetaInfo[0];
        [DefaultValue(0L)]
        public long playerRegistrationDate;
        [DefaultValue(null)]
        public BoxedBoolean isNewUser;
        
        public GetCMSMetaInfoReq() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                clientCmsMetaInfos = (CMSMetaInfo[])_input.ReadObjects(typeof(CMSMetaInfo));
                break;
            case 2:
                playerRegistrationDate = _input.ReadLong();
                break;
            case 3:
                isNewUser = (BoxedBoolean)_input.ReadObject(typeof(BoxedBoolean));
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            if ( clientCmsMetaInfos != null ) {
                _output.Write( 1, (ProtoItem[])clientCmsMetaInfos );
            }
            if ( playerRegistrationDate != 0 ) {
                _output.Write( 2, playerRegistrationDate );
            }
            // isNewUser is left out when null, so the reader can tell an unknown value from false;
            // GetCMSMetaInfoCommand sets it to null when its IsNewUser is null and otherwise wraps
            // the bool in a BoxedBoolean.
            if ( isNewUser != null ) {
                _output.Write( 3, isNewUser, true );
            }
        }
    }
    
    public class GetCMSMetaInfoResp : ProtoItem {
        /// <summary>
        /// Holds the server's entry per config type, the shape that ConfigLoader.Refresh searches
        /// by type, together with the user's A/B test allocations.
        /// </summary>
        public CMSMetaInfo[] serverCmsMetaInfos = new CMSMetaInfo[0];
        public ABTestUserAllocation[] abTestUserAllocation = new ABTestUserAllocation[0];
        
        public GetCMSMetaInfoResp() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                serverCmsMetaInfos = (CMSMetaInfo[])_input.ReadObjects(typeof(CMSMetaInfo));
                break;
            case 2:
                abTestUserAllocation = (ABTestUserAllocation[])_input.ReadObjects(typeof(ABTestUserAllocation));
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            if ( serverCmsMetaInfos != null ) {
                _output.Write( 1, (ProtoItem[])serverCmsMetaInfos );
            }
            if ( abTestUserAllocation != null ) {
                _output.Write( 2, (ProtoItem[])abTestUserAllocation );
            }
        }
    }
    
    public class GetCMSReq : ProtoItem {
        public string cmsType = string.Empty;
        
        public GetCMSReq() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                cmsType = _input.ReadString();
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            // cmsType is written even when empty, so key 1 is always present.
            _output.Write( 1, cmsType );
        }
    }
    /// <summary>
    /// Returns one config payload with its checksum; a missing key 1 leaves payload null.
    /// </summary>
    public class GetCMSResp : ProtoItem {
        [DefaultValue(null)]
        public byte[] payload = null;
        [DefaultValue("")]
        public string checksum = string.Empty;
        
        public GetCMSResp() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                payload = _input.ReadBytes();
                break;
            case 2:
                checksum = _input.ReadString();
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            if ( payload != null ) {
                _output.Write( 1, payload );
            }
            if ( !String.IsNullOrEmpty(checksum) ) {
                _output.Write( 2, checksum );
            }
        }
    }
    /// <summary>
    /// Carries a config type name with its content bytes, each written only when set.
    /// </summary>
    public class PublishCMS : ProtoItem {
        [DefaultValue("")]
        public string cmsType = string.Empty;
        [DefaultValue(null)]
        public byte[] cmsContent = null;
        
        public PublishCMS() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                cmsType = _input.ReadString();
                break;
            case 2:
                cmsContent = _input.ReadBytes();
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            if ( !String.IsNullOrEmpty(cmsType) ) {
                _output.Write( 1, cmsType );
            }
            if ( cmsContent != null ) {
                _output.Write( 2, cmsContent );
            }
        }
    }
}
