/*
 * Describes one config type as either side knows it: version, checksum, patch and full-content
 * URLs, and variant. ConfigLoader compares version and checksum to decide on a fetch, tries a
 * patch first when patchUrl is non-empty, and uses contentUrl for the full download.
 */
using System;
using System.ComponentModel;

using raksha;

namespace com.torvinex.cms.model {
    public class CMSMetaInfo : ProtoItem {
        /// <summary>
        /// type is the lookup key matched against a config handle's Name.
        /// </summary>
        public string type = string.Empty;
        [DefaultValue("")]
        public string version = string.Empty;
        [DefaultValue("")]
        public string checksum = string.Empty;
        [DefaultValue("")]
        public string patchUrl = string.Empty;
        [DefaultValue("")]
        public string contentUrl = string.Empty;
        [DefaultValue("")]
        public string variant = string.Empty;
        
        public CMSMetaInfo() {}
        
        protected override void ReadKey( int _key, ProtoInput _input ) {
            switch ( _key ) {
            case 1:
                type = _input.ReadString();
                break;
            case 2:
                version = _input.ReadString();
                break;
            case 3:
                checksum = _input.ReadString();
                break;
            case 4:
                patchUrl = _input.ReadString();
                break;
            case 5:
                contentUrl = _input.ReadString();
                break;
            // Key 6 has no case here, so it falls to Skip like any unknown key.
            case 7:
                variant = _input.ReadString();
                break;
            default:
                _input.Skip();
                break;
            }
        }
    
        public override void Write( ProtoOutput _output ) {
            // type is always written and every other field only when non-empty, so an empty value
            // and a missing key read back the same.
            _output.Write( 1, type );
            if ( !String.IsNullOrEmpty(version) ) {
                _output.Write( 2, version );
            }
            if ( !String.IsNullOrEmpty(checksum) ) {
                _output.Write( 3, checksum );
            }
            if ( !String.IsNullOrEmpty(patchUrl) ) {
                _output.Write( 4, patchUrl );
            }
            if ( !String.IsNullOrEmpty(contentUrl) ) {
                _output.Write( 5, contentUrl );
            }
            if ( !String.IsNullOrEmpty(variant) ) {
                _output.Write( 7, variant );
            }
        }
    }
}
