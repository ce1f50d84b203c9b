/*
 * Bundles the data, error and URL response returned by a synchronous request into one value-type
 * result, so assignments copy all three references.
 */
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// Send synchronous request result.
	/// </summary>
	public struct SendSynchronousRequestResult
	{
		private NSData m_data;

		public NSData Data { get => m_data; set => m_data = value; }

		private NSError m_error;

		public NSError Error { get => m_error; set => m_error = value; }

		private NSUrlResponse m_response;

		public NSUrlResponse Response { get => m_response; set => m_response = value; }
	}
}
