/*
 * Lists the query protocols a game server can be queried with; Unset is the first member, so it is
 * the value of a new or uninitialised field.
 */
namespace ServerQueryLib
{
    /// <summary>
    /// Defines different server protocals.
    /// </summary>
    public enum ServerProtocol
    {
        Unset,
        ASE,
        CallOfDuty,
        Doom3,
        QuakeWars,
        QuakeWorld,
        Quake3,
        Battlefield2,
        CryEngine,
        GameSpy,
        GameSpy2,
        GameSpy3,
        SourceEngine,
        UnrealEngine,
        UnrealEngine2,
        UnrealEngine2XMP
    }
}
