/*
 * Acts as an abstract common base for engine exceptions, adding no members.
 */
using System;

namespace IBusinessLogic.Exceptions
{
	public abstract class LANRINIAEngineException : Exception
	{
		protected LANRINIAEngineException()
		{
		}
	}
}
