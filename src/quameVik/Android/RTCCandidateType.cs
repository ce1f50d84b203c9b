/*
 * Candidate kinds, with Unknown at zero and lowercase members one to four.
 */
namespace quameVik.Android;

public enum RTCCandidateType
{
	Unknown = 0,
	host = 1,
	srflx = 2,
	prflx = 3,
	relay = 4
}
