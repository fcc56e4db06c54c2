/*
 * Verification workflow settings holding the hash algorithm to use, which defaults to MD5 when
 * constructed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using IBusinessLogic.Entities.Nodes;
using Localization;
using Resources.Types;

namespace IBusinessLogic.Entities.WorkFlow
{
    public class WorkFlowVerification : IWorkFlow
    {

        public HashTypeEnum HashType { get; set; }

        public WorkFlowVerification()
        {
            HashType = HashTypeEnum.MD5;
        }
    }
}
