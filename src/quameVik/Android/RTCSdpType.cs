/*
 * SDP kinds: OfferSdp at zero and AnswerSdp at one.
 */
namespace quameVik.Android;

public enum RTCSdpType
{
	OfferSdp,
	AnswerSdp
}
