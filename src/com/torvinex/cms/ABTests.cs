/*
 * Wire messages for fetching A/B tests: GetABTestsReq carries the player registration date,
 * GetABTestsResp returns tests, the user's allocations and a new-user flag, and
 * AllocateABTestAudit wraps a list of allocations. Each ReadKey maps a numeric field key to a
 * field and skips keys it does not know, and each Write emits the same keys.
 */
using System.ComponentModel;

using raksha;
using com.torvinex.model;
using com.torvinex.secure;
using com.torvinex.cms.model;

namespace com.torvinex.cms {
    public class GetABTestsReq : ProtoItem {
        [DefaultValue(0L)]
        public long playerRegistrationDate;
        
        public GetABTestsReq() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                playerRegistrationDate = _input.ReadLong();
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            // A zero date is not written, so on read the field keeps its default of 0.
            if ( playerRegistrationDate != 0 ) {
                _output.Write( 1, playerRegistrationDate );
            }
        }
    }
    public class GetABTestsResp : ProtoItem {
        /// <summary>
        /// Arrays start empty, so a response without keys 1 or 2 reads back as empty rather than
        /// null.
        /// </summary>
        public ABTest[] abTests = new ABTest[0];
        public ABTestUserAllocation[] userAllocations = new ABTestUserAllocation[0];
        public bool newUser = false;
        
        public GetABTestsResp() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                abTests = (ABTest[])_input.ReadObjects(typeof(ABTest));
                break;
            case 2:
                userAllocations = (ABTestUserAllocation[])_input.ReadObjects(typeof(ABTestUserAllocation));
                break;
            case 3:
                newUser = _input.ReadBool();
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            if ( abTests != null ) {
                _output.Write( 1, (ProtoItem[])abTests );
            }
            if ( userAllocations != null ) {
                _output.Write( 2, (ProtoItem[])userAllocations );
            }
            // newUser is written even when false, unlike the optional fields elsewhere.
            _output.Write( 3, newUser );
        }
    }
    public class AllocateABTestAudit : ProtoItem {
        public ABTestUserAllocation[] allocation = new ABTestUserAllocation[0];
        
        public AllocateABTestAudit() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                allocation = (ABTestUserAllocation[])_input.ReadObjects(typeof(ABTestUserAllocation));
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            if ( allocation != null ) {
                _output.Write( 1, (ProtoItem[])allocation );
            }
        }
    }
}
