/*
 * Saves and loads a project as a key/value file at configPath\configName\configName.encpj through
 * the Ini helper. NewConfigFile creates the file and writes the project header with blank port
 * settings and 247 blank device slots. ConfigPortWrite and ConfigDeviceIDWrite later fill those
 * keys from a NetConfigData. ReadConfigData does the reverse: it takes the file path directly and
 * rebuilds the device list through NetConfigData.addDevice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BeldeRio
{
    public class NetConfigFile
    {
        /// <summary>
        /// Returns true once every key is written; any exception is shown in a message box, logged
        /// and returned as false. The folder configPath\configName must already exist, because only
        /// the file is created here.
        /// </summary>
        public static bool NewConfigFile(NetConfigData configData)
        {

            try
            {
                string ConfigFileName = configData.configPath + "\\" + configData.configName + "\\" + configData.configName + ".encpj";
                // An existing file is kept, and its keys are overwritten below.
                if (!File.Exists(ConfigFileName))
                {
                    // The stream from File.Create is only needed to make the file, so it is closed
                    // before the Ini calls write to it.
                    FileStream fs = System.IO.File.Create(ConfigFileName);
                    fs.Close();
                    fs.Dispose();
                }
                Ini.IniWriteValue("NetConfigInfo.name", configData.configName, ConfigFileName);
                Ini.IniWriteValue("NetConfigInfo.path", configData.configPath, ConfigFileName);
                Ini.IniWriteValue("NetConfigInfo.deviceType", configData.deviceType.ToString(), ConfigFileName);
            
                Ini.IniWriteValue("NetConfigInfo.deviceNum", configData.deviceNum.ToString(), ConfigFileName);
                Ini.IniWriteValue("PortInfo.portName", null, ConfigFileName);
                Ini.IniWriteValue("PortInfo.portBaud", null, ConfigFileName);
                Ini.IniWriteValue("PortInfo.portDataBit", null, ConfigFileName);
                Ini.IniWriteValue("PortInfo.portStopBit", null, ConfigFileName);
                Ini.IniWriteValue("PortInfo.portParity", null, ConfigFileName);

                // Writes model and address keys for slots DeviceID_0 to DeviceID_246, the same
                // range that ConfigDeviceIDWrite rewrites.
                for (int i = 0; i < 247; i++)
                {
                    Ini.IniWriteValue("DeviceID_" + i.ToString() + ".deviceModel", null, ConfigFileName);
                    Ini.IniWriteValue("DeviceID_" + i.ToString() + ".deviceAddress", null, ConfigFileName); 
                }

                return true;
            }
            catch (Exception e)
            {

                System.Windows.MessageBox.Show(e.Message);
                Ini.WriteLog("NewConfigFile：" + e.Message + "\t" + DateTime.Now.ToString());
                return false;

            }
        }

        /// <summary>
        /// Unlike NewConfigFile, this has no try/catch, so a failed write reaches the caller.
        /// Numbers are stored as decimal text, which ReadConfigData turns back with Common.ToInt.
        /// </summary>
        public static void ConfigPortWrite(NetConfigData configData)
        {
            string ConfigFileName = configData.configPath + "\\" + configData.configName + "\\" + configData.configName + ".encpj";
            NetConfigData.PortInfo port = configData.portInfo;
            Ini.IniWriteValue("PortInfo.portName", port.portName, ConfigFileName);
            Ini.IniWriteValue("PortInfo.portBaud", port.portBaud.ToString(), ConfigFileName);
            Ini.IniWriteValue("PortInfo.portDataBit", port.portDataBit.ToString(), ConfigFileName);
            Ini.IniWriteValue("PortInfo.portStopBit", port.portStopBit.ToString(), ConfigFileName);
            Ini.IniWriteValue("PortInfo.portParity", port.portParity, ConfigFileName);

        }





        /// <summary>
        /// Slots below deviceNum get the device at that list index and the rest are cleared, so no
        /// stale keys remain. With 3 devices, DeviceID_0 to DeviceID_2 are filled and DeviceID_3 to
        /// DeviceID_246 are written as null. deviceID must hold at least deviceNum entries.
        /// </summary>
        public static void ConfigDeviceIDWrite(NetConfigData configData)
        {
            string ConfigFileName = configData.configPath + "\\" + configData.configName + "\\" + configData.configName + ".encpj";

            int num = configData.deviceNum;

            Ini.IniWriteValue("NetConfigInfo.deviceNum", num.ToString(), ConfigFileName);
            for (int i = 0; i < 247; i++)
            {

                if (i < num)
                {
                    Ini.IniWriteValue("DeviceID_" + i.ToString() + ".deviceModel", configData.deviceID[i].deviceModel, ConfigFileName);
                    Ini.IniWriteValue("DeviceID_" + i.ToString() + ".deviceAddress", configData.deviceID[i].deviceAddress.ToString(), ConfigFileName);
                }
                else
                {
                    Ini.IniWriteValue("DeviceID_" + i.ToString() + ".deviceModel", null, ConfigFileName);
                    Ini.IniWriteValue("DeviceID_" + i.ToString() + ".deviceAddress", null, ConfigFileName);
                }

            }

        }




        /// <summary>
        /// Name and path come from the keys as saved; they are not derived from configFile.
        /// </summary>
        public static void ReadConfigData(string configFile, NetConfigData configData)
        {
            if (File.Exists(configFile))
            {
                configData.configName = Ini.IniReadValue("NetConfigInfo.name", configFile);
                configData.configPath = Ini.IniReadValue("NetConfigInfo.path", configFile);
                configData.deviceType = Common.ToInt(Ini.IniReadValue("NetConfigInfo.deviceType", configFile));

                int num = Common.ToInt(Ini.IniReadValue("NetConfigInfo.deviceNum", configFile));

                configData.portInfo.portName = Ini.IniReadValue("PortInfo.portName", configFile);
                configData.portInfo.portBaud = Common.ToInt(Ini.IniReadValue("PortInfo.portBaud", configFile));
                configData.portInfo.portDataBit = Common.ToInt(Ini.IniReadValue("PortInfo.portDataBit", configFile));
                configData.portInfo.portStopBit = Common.ToInt(Ini.IniReadValue("PortInfo.portStopBit", configFile));
                configData.portInfo.portParity = Ini.IniReadValue("PortInfo.portParity", configFile);
                // The counter and list are reset before the loop because addDevice treats
                // deviceNum as the current count. The devices come back sorted by address,
                // whatever order the slots were saved in.
                configData.deviceNum = 0;
                configData.deviceID = new List<NetConfigData.DeviceID>();

                for (int i = 0; i < num; i++)
                {
                    NetConfigData.addDevice(
                        new NetConfigData.DeviceID()
                        {
                            deviceModel = Ini.IniReadValue("DeviceID_" + i.ToString() + ".deviceModel", configFile),
                            deviceAddress = Common.ToInt(Ini.IniReadValue("DeviceID_" + i.ToString() + ".deviceAddress", configFile))
                        },
                        configData);
                }

            }
            else
            {
                // A missing file is only logged, and configData is left as it was.
                Ini.WriteLog("NetConfigFile.ReadConfigData: The selected file is non-existent：" + configFile);
            }
        }

    }


}
