/*
 * Enums for load state, player errors and playback state. Values are explicit and not contiguous,
 * e.g. Unstarted is -1 and PlayerState has no 4, so casting an integer code names only the listed
 * values.
 */
namespace SharedControlsLib
{
    public enum FlashState
    {
        Loading = 0,
        Uninitialized = 1,
        Loaded = 2,
        Interactive = 3,
        Complete = 4,
    }

    public enum PlayerError
    {
        InvalidParameter = 2,
        RequestNotFound = 100,
        EmbedNotAllowed = 101,
        NotAllowed = 150,
    }

    public enum PlayerState
    {
        Ended = 0,
        Unstarted = -1,
        Playing = 1,
        Paused = 2,
        Buffering = 3,
        VideoCued = 5,
    }
}
