/*
 * Holds one network project in memory: its name, folder, device type, serial port settings and a
 * device list kept sorted by address. The static helpers add and remove devices and keep deviceNum
 * equal to the list's count.
 */
using System.Collections.Generic;

namespace BeldeRio
{
    public class NetConfigData
    {
        public class PortInfo
        {
            public string portName { get; set; }
            public int portBaud { get; set; }
            public int portDataBit { get; set; }
            public int portStopBit { get; set; }
            public string portParity { get; set; }
        }
        public class DeviceID
        {
            public string deviceModel { get; set; }
            public int deviceAddress { get; set; }
            public bool deviceIsConnect { get; set; }
            public int deviceFaultValue{ get; set; }
            public int disconnectCNT { get; set; }
            public bool MotorState { get; set; }
            public bool Servo_On{ get; set; }
        }
        public string configName { get; set; }
        public string configPath { get; set; }
        public int deviceType { get; set; }
        /// <summary>
        /// Count of entries in deviceID. addDevice and deleteDevice loop on this value, not on the
        /// list's Count, so any other change to the list must update it too.
        /// </summary>
        public int deviceNum { get; set; }
        public PortInfo portInfo = new PortInfo();
        public List<DeviceID> deviceID = new List<DeviceID>();

        /// <summary>
        /// 增加设备
        /// </summary>
        /// <param name="device"></param>
        public static void addDevice(NetConfigData.DeviceID device, NetConfigData configData)
        {  
           
            if (configData.deviceNum == 0)
            {
                configData.deviceID.Add(device);
                configData.deviceNum++;
                return;
            }

            // Looks for the slot after the last smaller address. For 2,5,9 and address 7, i=1
            // finds 7 > 5 and 7 < 9, so the device is inserted at index 2, giving 2,5,7,9.
            for (int i = 0; i < configData.deviceNum; i++)
            {

                if (device.deviceAddress > configData.deviceID[i].deviceAddress)
                {
                    // An address above all others is appended, e.g. 12 into 2,5,9.
                    if (i == configData.deviceNum - 1)
                    { 
                        configData.deviceID.Add(device);
                        configData.deviceNum++;
                        return;
                    }
                    else if (device.deviceAddress < configData.deviceID[i + 1].deviceAddress)
                    {
                        configData.deviceID.Insert(i + 1, device);
                        configData.deviceNum++;
                        return;
                    }
                }
            }
            // Reached when no stored address is smaller, e.g. 1 into 2,5,9, so the device goes to
            // the front.
            configData.deviceID.Insert(0, device);
            configData.deviceNum++;


        }


        public static bool deleteDevice(int address, NetConfigData configData)
        {
            if (configData.deviceNum == 0)
                return false;
            foreach (NetConfigData.DeviceID item in configData.deviceID)
            {
                if (item.deviceAddress == address)
                {
                    // Returning straight after Remove ends the foreach before the changed list is
                    // enumerated again, which would throw.
                    configData.deviceID.Remove(item);
                    configData.deviceNum--;
                    return true;
                }
           }
            return false;
        }
    }
}
