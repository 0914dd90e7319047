/*
 * Handler for one UserPacket subtype. Because T is contravariant, a handler for a base packet type
 * can stand in for a handler of a derived type.
 */
namespace Pvp
{
    using UnityEngine;

    using netshared;

    public delegate void UserPacketHandler<in T>(T p) where T : UserPacket;
}
