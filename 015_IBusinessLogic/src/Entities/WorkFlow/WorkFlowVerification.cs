using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using IBusinessLogic.Entities.DeviceSlot;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Verification;
using Localization;
using Resources.Types;
using Utilities.BoxExtensions;

namespace IBusinessLogic.Entities.WorkFlow
{
    public class WorkFlowVerification : IWorkFlow
    {

        public HashTypeEnum HashType { get; set; }

        public WorkFlowVerification()
        {
            // New verification workflows hash with MD5 unless a caller sets another HashType.
            HashType = HashTypeEnum.MD5;
        }
    }
}
