using System.Collections.Generic;

namespace DRATEVEX.Metering.Base.Driver
{
    public class DeviceAction
    {
        public DeviceAction()
        {
            Parameters = new List<DeviceParameter>();
        }

        /// <summary>
        /// RetryOnErrorCount, DataTarget and DeviceActionErrorBehavior are not taken from the
        /// definition and keep their defaults, so no retries are made until set. Throws if
        /// actionDefinition is null.
        /// </summary>
        public DeviceAction(DeviceActionDefinition actionDefinition)
        {
            Type = actionDefinition.Type;
            Name = actionDefinition.Name;
            ActionKey = actionDefinition.ActionKey;
            // A new list, so adding or removing parameters here leaves the definition's list
            // unchanged.
            Parameters = new List<DeviceParameter>();

            foreach (var parameter in actionDefinition.Parameters)
            {
                Parameters.Add(new DeviceParameter(parameter));
            }
        }

        /// <summary>
        /// Aktionsschlüssel so wie im Driver ausgewiesen
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type der Aktion (siehe Aktionentopology)
        /// </summary>
        public DeviceActionType Type { get; set; }

        /// <summary>
        /// Wie oft soll die Aktion bei einem Kommunikationsfehler wiederholt werden.
        /// 0 = Es wird kein wiederholungsversuch durchgeführt
        /// </summary>
        public int RetryOnErrorCount { get; set; }

        /// <summary>
        /// Name des Logischen Objektes welches die Werte empfangen soll.
        /// Wird benutzt um zuordnung zu PartialInformations herzustellen.
        /// </summary>
        public string DataTarget { get; set; }

        /// <summary>
        /// Key for the action in configuration.
        /// </summary>
        public string ActionKey { get; set; }

        public DeviceActionErrorBehavior DeviceActionErrorBehavior { get; set; }

        public List<DeviceParameter> Parameters { get; set; }
    }
}
