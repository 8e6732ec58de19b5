/*
 * Defines A/B test targeting states and ABTestDiff, a single field override that names a field
 * path and the value to put there, with an optional schema scope.
 */
using System;
using System.ComponentModel;

using raksha;

namespace com.torvinex.cms.model {
    public enum ABTestTarget {
        NA = 0,
        ABTestNewUsers = 1,
        ABTestAllUsers = 2,
        ABTestSuspend = 3,
    }
    
    public class ABTestDiff : ProtoItem {
        public string fieldPath = string.Empty;
        public string value = string.Empty;
        [DefaultValue("")]
        public string schemaScope = string.Empty;
        
        public ABTestDiff() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                fieldPath = _input.ReadString();
                break;
            case 2:
                value = _input.ReadString();
                break;
            case 3:
                schemaScope = _input.ReadString();
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            // fieldPath and value are written even when empty; schemaScope is written only when
            // non-empty and otherwise reads back as empty.
            _output.Write( 1, fieldPath );
            _output.Write( 2, value );
            if ( !String.IsNullOrEmpty(schemaScope) ) {
                _output.Write( 3, schemaScope );
            }
        }
    }
}
