using System.Collections.Generic;
using DRATEVEX.Metering.Obis;

namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// Edits the OBIS ids of the vendor-specific info list.
    /// </summary>
    public class EditObisInfoListWindow : EditObisListWindow
    {
        public EditObisInfoListWindow(List<ObisId> ids)
            : base(ids)
        {
            Title = "Info list";
        }
    }
}
