using Daldatra.Shared.DataContracts.Signalr.AgentDtos;

namespace Daldatra.Shared.DataContracts.DeviceRegistration
{
    /// <summary>
    /// The device's answer to a challenge: the identifier it registers under, the challenge it
    /// answers, its signature over both, and its details.
    /// </summary>
    public record ChallengeResponse(string SerialNumberOrHwid, ChallengeRequest ChallengeRequest, byte[] Signature, AgentDeviceDetails AgentDeviceDetails);
}
