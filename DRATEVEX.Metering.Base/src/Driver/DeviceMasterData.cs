using System.Collections.Generic;

namespace DRATEVEX.Metering.Base.Driver
{
    public class DeviceMasterData
    {
        public DeviceMasterData()
        {
            // Starts empty so parameters can be added without a null check.
            Parameters = new List<DeviceParameter>();
        }

        /// <summary>
        /// *unverschlüsselt: SN, asymmetrisch verschlüsselt: OWNER_ID
        /// </summary>
        public string Ident { get; set; }

        /// <summary>
        /// DRIVER_KEY, key zur Identifikation des Geräteteibers
        /// </summary>
        public string DriverKey { get; set; }

        /// <summary>
        /// N - Setting N, Gemäß eigener Initilisierungsbeschreibung
        /// alle Passwörter die für die Kommunikation nötig sind
        /// Serverschlüssel
        /// </summary>
        public List<DeviceParameter> Parameters { get; set; }


        /// <summary>
        /// Not set by the constructor; stays null unless sub-devices are assigned.
        /// </summary>
        public DeviceMasterData[] SubDevicesMasterData { get; set; }
    }
}
