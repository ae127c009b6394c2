/*
 * Low-level mouse hook data; mouseData holds wheel delta or X-button, depending on message.
 */
using Win32API.Headers.WinUser.Enumerations;

namespace Win32API.Headers.WinUser.Structures
{
    public struct MSLLHOOKSTRUCT
    {
        public POINT pt;
        public int mouseData;
        public LLMHF flags;
        public int time;
        public int dwExtraInfo;
    }
}
