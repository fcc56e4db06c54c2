using System;

namespace IBusinessLogic.Exceptions
{
	/// <summary>
	/// Derives from Exception directly, so handlers catching LANRINIAEngineException never see it.
	/// </summary>
	public class TransferLimitException : Exception
	{
		public TransferLimitException() : base("Transfer limit reached")
		{

		}
	}
}
