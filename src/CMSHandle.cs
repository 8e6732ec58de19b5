/*
 * Contract for a receiver that is handed a decoded config item of a ProtoItem type through
 * Populate.
 */
using raksha;
using UnityEngine;
using TorviNex.Logger;

public interface CMSHandle<T> where T : ProtoItem
{
    void Populate(T config);
}
