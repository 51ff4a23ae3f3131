using System;
using System.Collections.Generic;
using System.Linq;

using SchLibGenerationTool.Common;
using SchLibGenerationTool.Source_Code.Model;

namespace SchLibGenerationTool.Import.ViewModel
{
    /// <summary>
    /// Maps pasted columns onto pin properties; property indexes are the PinProperty values.
    /// </summary>
    public class PinImportWizardViewModel : ImportWizardViewModel
    {
        protected override Dictionary<int, string> GetProperties()
        {
            return Enum.GetValues(typeof(PinProperty)).Cast<PinProperty>()
                .ToDictionary(p => (int)p, p => p.GetLocalizedEnumName());
        }

        /// <summary>
        /// A value is valid when the paste could set it, tried on a scratch pin.
        /// </summary>
        protected override bool IsValid(int propertyIndex, string value)
        {
            return PinFillHelper.SetPinValue(new Pin(), (PinProperty)propertyIndex, value);
        }
    }
}
