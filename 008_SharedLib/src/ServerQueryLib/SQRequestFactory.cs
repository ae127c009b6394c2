/*
 * Builds the raw request packet to send to a game server for a given protocol and kind of request,
 * mostly from fixed byte arrays. A null result means the combination has no packet here, or that
 * the needed reply is missing or in an unexpected form. For GameSpy3 and SourceEngine a two-step
 * exchange is built in: the Challenge packet is sent first, then the server's reply is passed back
 * as ChallengeResponse with RequestType set to ChallaengeResponse and ChallengeResponseType naming
 * the query wanted, and the final packet is built from that reply.
 */
namespace ServerQueryLib
{
    using System;
    using System.Text;

    public static class SQRequestFactory
    {
        /// <summary>
        /// ChallengeResponseType and ChallengeResponse are read only in the ChallaengeResponse
        /// cases; every other case ignores them, and combinations with no case fall out of the
        /// switch to the final return null.
        /// </summary>
        public static byte[] CreateRequest(ServerRequestType RequestType, ServerRequestType ChallengeResponseType, byte[] ChallengeResponse, ServerProtocol Protocol)
        {
            switch (Protocol)
            {
                case ServerProtocol.Battlefield2:
                    switch (RequestType)
                    {
                        case ServerRequestType.Status:
                            // Status has no packet for this protocol, so callers get null just as
                            // for an unlisted type.
                            return null;
                        case ServerRequestType.Info:
                            return new byte[] { 254, 253, 0, 0, 0, 0, 0, 255, 255, 255, 1 };
                        case ServerRequestType.Players:
                            return new byte[] { 254, 253, 0, 0, 0, 0, 0, 255, 255, 0, 0 };
                        case ServerRequestType.Team:
                            return new byte[] { 254, 253, 0, 0, 0, 0, 0, 255, 255, 255, 0 };
                    }
                    break;
                case ServerProtocol.GameSpy:
                    switch (RequestType)
                    {
                        case ServerRequestType.Status:
                            return Encoding.ASCII.GetBytes("\\status\\");
                        case ServerRequestType.Players:
                            return Encoding.ASCII.GetBytes("\\players\\");
                        case ServerRequestType.Basic:
                            return Encoding.ASCII.GetBytes("\\basic\\");
                        case ServerRequestType.Info:
                            return Encoding.ASCII.GetBytes("\\info\\");
                        case ServerRequestType.Rules:
                            return Encoding.ASCII.GetBytes("\\rules\\");
                        case ServerRequestType.Echo:
                            return Encoding.ASCII.GetBytes("\\echo\\");
                    }
                    break;
                case ServerProtocol.GameSpy2:
                    switch (RequestType)
                    {
                        case ServerRequestType.Status:
                            return null;
                        case ServerRequestType.Info:
                            // Info and Players send identical bytes for this protocol; only Team
                            // differs, in its last byte.
                            return new byte[] { 254, 253, 0, 72, 83, 87, 0, 255, 255, 0 };
                        case ServerRequestType.Players:
                            return new byte[] { 254, 253, 0, 72, 83, 87, 0, 255, 255, 0 };
                        case ServerRequestType.Team:
                            return new byte[] { 254, 253, 0, 72, 83, 87, 0, 255, 255, 255 };
                    }
                    break;
                case ServerProtocol.GameSpy3:
                    switch (RequestType)
                    {
                        case ServerRequestType.Challenge:
                            // Asks the server for a challenge; its reply is what later comes back
                            // in as ChallengeResponse.
                            return new byte[] { 254, 253, 9, 0, 0, 0, 0 };
                        case ServerRequestType.ChallaengeResponse:
                            if (ChallengeResponse == null) return null;
                            // Only a reply whose first byte is 9 is used; any other first byte
                            // gives null.
                            if (ChallengeResponse[0] == 9)
                            {
                                // The challenge is the ASCII number starting at byte 5 and ending
                                // at the next zero byte; it is parsed as a long and cast to int,
                                // keeping the low 32 bits, so the text 4294967295 becomes -1. With
                                // no zero byte after index 5 the length is negative and GetString
                                // throws, and non-numeric text makes long.Parse throw.
                                int challenge = (int)long.Parse(Encoding.ASCII.GetString(ChallengeResponse, 5, Array.IndexOf(ChallengeResponse, (byte)0, 5) - 5));
                                if (challenge < 0)
                                    challenge = (int)(4294967296L - Math.Abs(challenge));

                                // Bytes 0 to 6 form a fixed header, bytes 7 to 10 carry the
                                // challenge, bytes 11 to 13 are flags for the part wanted and byte
                                // 14 is a fixed 1.
                                byte[] request = new byte[15];
                                request[0] = 254;
                                request[1] = 253;
                                request[2] = 0;
                                request[3] = 10;
                                request[4] = 1;
                                request[5] = 1;
                                request[6] = 1;
                                // On a little-endian machine element 0 of BitConverter.GetBytes is
                                // the lowest byte, so bytes 7 to 10 carry the challenge high byte
                                // first: 0x01020304 gives 1, 2, 3, 4.
                                request[7] = BitConverter.GetBytes(challenge >> 24)[0];
                                request[8] = BitConverter.GetBytes((challenge >> 16) % 256)[0];
                                request[9] = BitConverter.GetBytes((challenge >> 8) % 256)[0];
                                request[10] = BitConverter.GetBytes(challenge % 256)[0];
                                request[11] = 0;
                                request[12] = 0;
                                request[13] = 0;
                                request[14] = 0;
                                // Only the flag matching ChallengeResponseType is set to 255; any
                                // other type leaves all three flags at 0.
                                if (ChallengeResponseType == ServerRequestType.Info) request[11] = 255;
                                if (ChallengeResponseType == ServerRequestType.Players) request[12] = 255;
                                if (ChallengeResponseType == ServerRequestType.Team) request[13] = 255;
                                request[14] = 1;
                                return request;
                            }
                            return null;
                    }
                    break;
                case ServerProtocol.CallOfDuty:
                    // Status and Info share one packet for this protocol.
                    if (RequestType == ServerRequestType.Status || RequestType == ServerRequestType.Info)
                        return new byte[] { 255, 255, 255, 255, 103, 101, 116, 115, 116, 97, 116, 117, 115, 0 };
                    break;
                case ServerProtocol.QuakeWars:
                    switch (RequestType)
                    {
                        case ServerRequestType.Status:
                            return new byte[] { 255, 255, 103, 101, 116, 73, 110, 102, 111, 0, 0 };
                        case ServerRequestType.Info:
                            return new byte[] { 255, 255, 103, 101, 116, 73, 110, 102, 111, 69, 120, 0 };
                    }
                    break;
                case ServerProtocol.Quake3:
                    switch (RequestType)
                    {
                        case ServerRequestType.Status:
                            return new byte[] { 255, 255, 255, 255, 103, 101, 116, 115, 116, 97, 116, 117, 115, 0 };
                        case ServerRequestType.Info:
                            return new byte[] { 255, 255, 255, 255, 103, 101, 116, 105, 110, 102, 111, 0 };
                    }
                    break;
                case ServerProtocol.QuakeWorld:
                    if (RequestType == ServerRequestType.Status)
                        return new byte[] { 255, 255, 255, 255, 115, 116, 97, 116, 117, 115, 0 };
                    break;
                case ServerProtocol.Doom3:
                    if (RequestType == ServerRequestType.Status)
                        return new byte[] { 255, 255, 103, 101, 116, 73, 110, 102, 111, 0 };
                    break;
                case ServerProtocol.CryEngine:
                    switch (RequestType)
                    {
                        case ServerRequestType.Players:
                            return new byte[] { 127, 255, 255, 255, 112, 108, 97, 121, 101, 114, 115 };
                        case ServerRequestType.Rules:
                            return new byte[] { 127, 255, 255, 255, 114, 117, 108, 101, 115 };
                        case ServerRequestType.Status:
                            return new byte[] { 127, 255, 255, 255, 115, 116, 97, 116, 117, 115 };
                    }
                    break;
                case ServerProtocol.SourceEngine:
                    switch (RequestType)
                    {
                        case ServerRequestType.Rules:
                            return new byte[] { 255, 255, 255, 255, 86, 0, 0, 0, 0 };
                        case ServerRequestType.Players:
                            return new byte[] { 255, 255, 255, 255, 85, 0, 0, 0, 0 };
                        case ServerRequestType.Challenge:
                            return new byte[] { 255, 255, 255, 255, 87 };
                        case ServerRequestType.Info:
                            return null;
                        case ServerRequestType.Status:
                            return new byte[] { 255, 255, 255, 255, 84, 83, 111, 117, 114, 99, 101, 32, 69, 110, 103, 105, 110, 101, 32, 81, 117, 101, 114, 121, 0 };
                        case ServerRequestType.Ping:
                            // Ping is a single byte, unlike the other packets for this protocol,
                            // which begin with four 255 bytes.
                            return new byte[] { 105 };
                        case ServerRequestType.ChallaengeResponse:
                            // Byte 4 must be 65 for the reply to be used; ChallengeResponse is
                            // indexed here without a null check, so a null reply or one shorter
                            // than nine bytes throws instead of returning null.
                            if (ChallengeResponse[4] == 65)
                            {
                                byte[] request;
                                // The Players or Rules packet is built by calling this method
                                // again with that type; its four zero bytes at positions 5 to 8
                                // are then overwritten with bytes 5 to 8 of the reply, so the
                                // challenge is echoed back unchanged.
                                if (ChallengeResponseType == ServerRequestType.Players)
                                    request = CreateRequest(ServerRequestType.Players, ChallengeResponseType, ChallengeResponse, Protocol);
                                else if (ChallengeResponseType == ServerRequestType.Rules)
                                    request = CreateRequest(ServerRequestType.Rules, ChallengeResponseType, ChallengeResponse, Protocol);
                                else
                                    return null;

                                request[5] = ChallengeResponse[5];
                                request[6] = ChallengeResponse[6];
                                request[7] = ChallengeResponse[7];
                                request[8] = ChallengeResponse[8];
                                return request;
                            }
                            return null;
                        // Every branch of this inner switch returns, so no break is needed before
                        // the next protocol case.
                        default:
                            return null;
                    }
                case ServerProtocol.UnrealEngine:
                    switch (RequestType)
                    {
                        case ServerRequestType.Players:
                            return new byte[] { 120, 0, 0, 0, 2 };
                        case ServerRequestType.Status:
                            return new byte[] { 120, 0, 0, 0, 1 };
                        case ServerRequestType.Basic:
                            return new byte[] { 120, 0, 0, 0, 0 };
                    }
                    // Any other request type for this protocol returns null directly.
                    return null;
                default:
                    return null;
            }
            return null;
        }
    }
}
