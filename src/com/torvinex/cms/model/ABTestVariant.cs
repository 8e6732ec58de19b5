/*
 * One variant of an A/B test: its id, description, allocation percent and the field overrides it
 * applies.
 */
using raksha;

namespace com.torvinex.cms.model {
    public class ABTestVariant : ProtoItem {
        public string id = string.Empty;
        public string description = string.Empty;
        /// <summary>
        /// If key 3 is absent on read, percent stays at 25.
        /// </summary>
        public uint percent = 25;
        public ABTestDiff[] diffs = new ABTestDiff[0];
        
        public ABTestVariant() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                id = _input.ReadString();
                break;
            case 2:
                description = _input.ReadString();
                break;
            case 3:
                percent = _input.ReadUint();
                break;
            case 4:
                diffs = (ABTestDiff[])_input.ReadObjects(typeof(ABTestDiff));
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            _output.Write( 1, id );
            _output.Write( 2, description );
            // id, description and percent are always written, so percent is sent even when it
            // equals the default of 25; diffs only when not null.
            _output.Write( 3, percent );
            if ( diffs != null ) {
                _output.Write( 4, (ProtoItem[])diffs );
            }
        }
    }
}
