/*
 * Wraps a bool in a message so a field holding it can be absent, which a plain bool cannot.
 */
using System.ComponentModel;

using raksha;

namespace com.torvinex.cms {
    public class BoxedBoolean : ProtoItem {
        [DefaultValue(false)]
        public bool value = false;
        
        public BoxedBoolean() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                value = _input.ReadBool();
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            // False writes no key, so an object with no keys reads back as false.
            if ( value == true ) {
                _output.Write( 1, value );
            }
        }
    }
}
