/*
 * Defines A/B test lifecycle states and the record pairing an A/B test id with the variant id a
 * user is placed in.
 */
using raksha;

namespace com.torvinex.cms.model {
    public enum ABTestState {
        NA = 0,
        ABTestDraft = 1,
        ABTestRunning = 2,
        ABTestArchived = 3,
        ABTestLaunching = 4,
        ABTestStopping = 5,
    }
    
    
    public class ABTestUserAllocation : ProtoItem {
        /// <summary>
        /// Both ids default to empty strings when their key is missing on read.
        /// </summary>
        public string abTestId = string.Empty;
        public string variantId = string.Empty;
        
        public ABTestUserAllocation() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                abTestId = _input.ReadString();
                break;
            case 2:
                variantId = _input.ReadString();
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            // Both ids are written unconditionally, even when empty.
            _output.Write( 1, abTestId );
            _output.Write( 2, variantId );
        }
    }
}
