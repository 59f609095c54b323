/*
 * Holds the two import choices and moves them to and from the host's module settings under fixed
 * keys; both default to false when nothing is stored yet.
 */
using PreCad.Plugin;
using PreCad.Setting;

namespace ExchangeJwc
{
    internal class JwcReadOptions
    {
        public bool LayerNameMatching;
        public bool ExpandLayerGroup;

        public void Read( ModuleSetting ms )
        {
            // These keys must match the ones in Write, or saved choices are never read back.
            LayerNameMatching = ms.GetBoolean( "LayerNameMatching", false );
            ExpandLayerGroup = ms.GetBoolean( "ExpandLayerGroup", false );
        }
        public void Write( ModuleSetting ms )
        {
            ms.PutBoolean( "LayerNameMatching", LayerNameMatching );
            ms.PutBoolean( "ExpandLayerGroup", ExpandLayerGroup );
        }
    }
}
