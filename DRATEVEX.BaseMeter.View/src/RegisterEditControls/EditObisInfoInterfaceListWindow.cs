using System.Collections.Generic;
using DRATEVEX.Metering.Obis;

namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// Edits the OBIS ids the info interface lists.
    /// </summary>
    public class EditObisInfoInterfaceListWindow : EditObisListWindow
    {
        public EditObisInfoInterfaceListWindow(List<ObisId> ids)
            : base(ids)
        {
            Title = "Info interface list";
        }
    }
}
