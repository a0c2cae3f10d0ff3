using System.IO;
using System.Web.SessionState;


namespace Sydavan.Client
{
	/// <summary>
	/// Session data serialization interface.
	/// </summary>
	public interface ISessionSerializer
	{
		/// <summary>
		/// Must read exactly what Serialize writes.
		/// </summary>
		SessionStateStoreData Deserialize(Stream stream);

		void Serialize(SessionStateStoreData item, Stream stream);
	}
}
