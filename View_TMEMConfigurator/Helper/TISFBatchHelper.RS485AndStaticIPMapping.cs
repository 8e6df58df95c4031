/*
 * Builds and reads back batched device-parameter traffic for sensors: the RS485 baud parameter,
 * the static IP map table and the client role, plus a per-device command in CommandDefState. The
 * "_Fill" and "create…" methods only queue requests, commands or writes into BatchHelper. The
 * "_GetValues" methods run after the batch has been processed and read each reply with the same
 * bus, device, parameter, index, version and interface arguments used to queue it, so the two
 * sides must stay in step. Write flows switch each sensor into config mode, queue all writes,
 * pause and switch it back. Failures mostly end as 0, false or an empty string.
 */
using System;
using System.Linq;
using System.Threading;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using InterfaceID = SmartFrame.Basic.SMSInterfaceUtils.InterfaceID;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper {
   public partial class TISFBatchHelper : IDisposable {

      //---------DEFSTART----------------

      //-> Def State
      /// <param name="sensorKeys"></param>
      internal void CommandDefState(int[] sensorKeys) {
         // Queues one command per recognised sensor and sends nothing itself; a null key array
         // queues nothing.
         if(null == sensorKeys) {
            return;
         }

         // Keys that have no proxy or no software info are skipped silently, because the
         // null-conditional chain yields null.
         foreach(int key in sensorKeys) {
            var currentDevice = this.Master?.GetDeviceProxy(key)?.SWInfo();

            if(null != currentDevice) {
               // When UserIfcID is not defined, the switch sees ifcUndefined and falls to default,
               // so the key is skipped.
               switch(currentDevice.UserIfcID.IsDefined ? (InterfaceID)currentDevice.UserIfcID.Value : InterfaceID.ifcUndefined) {
                  case InterfaceID.SMUUserIfcType:
                     // SMU interfaces get the command only when IsVersion(600) passes; otherwise
                     // the loop moves on to the next key.
                     if(!currentDevice.IsVersion(600)) {
                        continue;
                     }
                     this.BatchHelper.AddUATToBatch(currentDevice.BusNr, currentDevice.DeviceID, 2020, 2, 0, MessageType.Command, currentDevice, 600, InterfaceID.SMUUserIfcType);
                     break;
                  case InterfaceID.AMV2UserIfcType:
                     this.BatchHelper.AddUATToBatch(currentDevice.BusNr, currentDevice.DeviceID, 2020, 2, 0, MessageType.Command, currentDevice, 200, InterfaceID.AMV2UserIfcType);
                     break;
                  case InterfaceID.SMU48UserIfcType:
                     // SMU48 uses a different parameter address (1000/346) with uint.MaxValue as
                     // the value and version 0, unlike the 2020/2 command used for the other two
                     // interfaces.
                     this.BatchHelper.AddUATToBatch(currentDevice.BusNr, currentDevice.DeviceID, 1000, 346, uint.MaxValue, MessageType.Command, currentDevice, 0, InterfaceID.SMU48UserIfcType);
                     break;
                  default:
                     continue;
               }
            }
         }

      }

      //<- Def State

      //---------DEFEND------------


      internal int[] getKeys(SensorSettings[] sensors) {
         // Returns the keys in the same order as the array: null gives null and an empty array
         // gives an empty key array.
         if(null == sensors) {
            return null;
         }

         int[] keys = new int[sensors.Length];

         for(int i = 0; i < sensors.Length; i++) {
            keys[i] = sensors[i].Key;
         }

         return keys;
      }

      internal void StartAndWaitForDummyBatch(int waitTime) {
         // Runs whatever is queued, waits for it, then waits waitTime more without blocking.
         this.BatchHelper.StartAndWaitForBatch();
         App.Settings.Module.HW.Clock.NoBlockingWaitFor(waitTime);
         // Received parameters are cleared, so any replies from this batch are thrown away and
         // cannot be read by later _GetValues calls.
         this.BatchHelper.ClearAllReceivedParameter();
      }

      /// <summary>
      /// A snapshot array of the current sensor settings, or null when tisf is null; later changes
      /// to the dictionary do not change an array already returned.
      /// </summary>
      internal SensorSettings[] ActiveSensors => this.tisf?.Sensors.Values.ToArray();

      #region "RS485 Settings"


      
      /// <summary>
      /// Returns true only when the sensor's user interface and version pass the checks in
      /// UserIfcSensor.
      /// </summary>
      public bool getUserIfcfromSensor(int sKey)
      {
          return UserIfcSensor(sKey);
      }
      
      private bool UserIfcSensor(int sKey)
      {

          DeviceProxy proxy = Master.GetDeviceProxy(sKey);
          // Load data is fetched only when the proxy is missing or IsSMv2() is true, so a non-SMv2
          // device ends with sensor null and the method returns false.
          SensorCompleteData sensor = proxy is null || proxy.IsSMv2() ? TMEMControl.getSensorLoadData(sKey) : null;

          if (sensor is null || proxy is null) {
              return false;
          }
          var currentDevice = proxy.SWInfo();
          try
          {
              // SMU and SMU48 both need IsVersion(700); AMV2 needs IsVersion(200). Any other
              // interface returns false.
              if (currentDevice.IsVersion(700) && (int)currentDevice.UserIfcID == (int)InterfaceID.SMUUserIfcType)
              {
                  return true;
              }
              if (currentDevice.IsVersion(700) && (int)currentDevice.UserIfcID == (int)InterfaceID.SMU48UserIfcType)
              {
                  return true;
              }
              if (currentDevice.IsVersion(200) && (int)currentDevice.UserIfcID == (int)InterfaceID.AMV2UserIfcType)
              {
                  return true;
              }
              else
              {
                  return false;
              }

          }
          catch 
          {
              // Any exception raised while the interface or version is checked gives false instead
              // of reaching the caller.
              return false;
          }
      }





      private int getTMUserIfcVersion(IDeviceSWInfo sensor)
      {
          // Maps the unit type to the version passed with RS485 requests. For example, AMV2_SM_MOD
          // gives 200, while AMV2_SM_UST and AMV2_UST give 100.
          switch (sensor.UnitType)
          {
              case UnitType.SMU_Module:
                  return 700;
              case UnitType.SMU48_SM_MOD:
                  return 700;
              case UnitType.AMV2_SM_UST:
                  return 100;
              case UnitType.AMV2_SM_MOD:
                  return 200;
              case UnitType.AMV2_UST:
                  return 100;
              // 0 marks an unsupported unit, and every RS485 caller returns early on it without
              // queueing or reading anything.
              default:
                  return 0;
          }
      }

      public void loadSensorRS485InfoNum_Fill(int sKey) 
      {
          createSensorRS485InfoNum_Fill(sKey);
      }


      private void createSensorRS485InfoNum_Fill(int sKey) {

          // Uses the same proxy gate as UserIfcSensor, so only SMv2 devices that have load data
          // get a request queued.
          DeviceProxy proxy = Master.GetDeviceProxy(sKey);
          SensorCompleteData sensor = proxy is null || proxy.IsSMv2() ? TMEMControl.getSensorLoadData(sKey) : null;

          if (sensor is null || proxy is null) {
              return;
          }

          var currentDevice = proxy.SWInfo();

          // Bus and sensor ID come from the load data here, but the matching read uses
          // SWInfo.BusNr and the tisf SensorID, so the reply is found only if both name the same
          // device.
          int sensorid = sensor.sensorSettings.SensorID;
          int bus = sensor.bus;
          int tmVersion = getTMUserIfcVersion(currentDevice);
          if (tmVersion == 0) return;

          // Queues a read request for 2000/13 with value 0, addressed with the interface ID the
          // device itself reports.
          this.BatchHelper.AddUATToBatch(bus, sensorid, 2000, 13, 0, SmartFrame.Modules.View.SMSCommand.MessageType.Request, currentDevice, tmVersion, (InterfaceID)currentDevice.UserIfcID.Value);
      }

      public int loadSensorRS485Baud_GetValues(int sKey) 
      {
          // Returns 0 when tisf is null or the key is unknown to it. 0 also stands for an
          // unsupported unit, a missing reply or an error, so callers cannot tell these cases
          // apart.
          if (!(tisf?.validSensorKey(sKey) ?? false))
          {
              return 0;
          }

          var sensor = Master.GetDeviceProxy(sKey)?.SWInfo();
          if (sensor is null)
          {
              return 0;
          }
          // tisf.Sensors[sKey] is safe to index only because validSensorKey has passed just above.
          return loadSensorRS485BaudNumBatchRR_GetValues(sensor, tisf.Sensors[sKey]);
      }



      /// <param name="SWInfo"></param>
      /// <param name="s"></param>
      private int loadSensorRS485BaudNumBatchRR_GetValues(IDeviceSWInfo SWInfo, SensorSettings s) {
          
          try
          {

              object p = null;
              int tmVersion = getTMUserIfcVersion(SWInfo);
              if (tmVersion == 0) return 0;
              // The found/not-found result is ignored. If no reply arrived, p stays null and
              // Convert.ToInt32(null) returns 0.
              BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, s.SensorID, 2000, 13, ref p, 0, 0, SWInfo, tmVersion, (InterfaceID)SWInfo.UserIfcID.Value);
              return Convert.ToInt32(p);

          }
          catch
          {
              return 0;

          }
 

      }

      public void changeSensorRS485Interface_Fill(int sKey, int baudrate) 
      {
          createSensorRS485Baudswitch(sKey,baudrate);
      }


      /// <summary>
      /// Uses the same gate and addressing as the RS485 load request, but writes the given baudrate
      /// into 2000/13 instead of requesting it.
      /// </summary>
      private void createSensorRS485Baudswitch(int sKey, int baudrate) {

          DeviceProxy proxy = Master.GetDeviceProxy(sKey);
          SensorCompleteData sensor = proxy is null || proxy.IsSMv2() ? TMEMControl.getSensorLoadData(sKey) : null;

          if (sensor is null || proxy is null) {
              return;
          }

          var currentDevice = proxy.SWInfo();

          int sensorid = sensor.sensorSettings.SensorID;
          int bus = sensor.bus;
          int tmVersion = getTMUserIfcVersion(currentDevice);
          if (tmVersion == 0) return;


          // The value is sent unchecked: whatever baudrate the caller passes is written.
          this.BatchHelper.AddUATToBatch(bus, sensorid, 2000, 13, baudrate, SmartFrame.Modules.View.SMSCommand.MessageType.ParameterWrite, currentDevice, tmVersion, (InterfaceID)currentDevice.UserIfcID.Value);
      }

      public int changeSensorRS485Interface_GetValues(int sKey) 
      {

          if (!(tisf?.validSensorKey(sKey) ?? false))
          {
              return 0;
          }

          var sensor = Master.GetDeviceProxy(sKey)?.SWInfo();
          if (sensor is null)
          {
              return 0;
          }
          // Reads the same 2000/13 reply as loadSensorRS485Baud_GetValues, so after a write batch
          // it returns the value the device reports back, or 0 as described there.
          return changeSensorRS485InterfaceBatchRR_GetValues(sensor, tisf.Sensors[sKey]);

      }



      /// <param name="SWInfo"></param>
      /// <param name="s"></param>
      private int changeSensorRS485InterfaceBatchRR_GetValues(IDeviceSWInfo SWInfo, SensorSettings s) {
          
          try
          {

              object p = null;
              int tmVersion = getTMUserIfcVersion(SWInfo);
              if (tmVersion == 0) return 0;
              BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, s.SensorID, 2000, 13, ref p, 0, 0, SWInfo, tmVersion, (InterfaceID)SWInfo.UserIfcID.Value);
              return Convert.ToInt32(p);

          }
          catch
          {
              return 0;
              
          }
 
      }
      #endregion

      #region "Ethernet Settings"

      #region Client Name + Server IP

      internal string ReadSensorStaticIPMapping_BGW(View_TMEMConfigurator Master, BGWDelegateArguments context) {
         // A null or wrong argument type is treated as nothing to do and returns an empty string,
         // which callers also get on success.
         var args = context as EthernetBGWDelegateArguments;

         if(null == args)
            return string.Empty;

         // Only this read stage catches exceptions; the first one stops the loop and its message
         // becomes the return value.
         try {
            foreach(var current in args.wrapperList) {
               if(current is SensorEthernetWrapper sensorWrapper) {
                  // The Master parameter hides the member of the same name. If the parameter is
                  // null, swInfo becomes null and the sensor is skipped.
                  var swInfo = Master?.GetDeviceProxy(current.Key).SWInfo();
                  if(null != swInfo && this.tisf.validSensorKey(current.Key)) 
                     this.createLoadStaticIPMappingBatchRR_Fill(swInfo, swInfo.BusNr, swInfo.DeviceID);
               }
            }
         }
         catch(Exception ex) {
            return ex.Message;
         }

         return string.Empty;

      }

      internal string ReadSensorStaticIPMapping_BGW_GetValues(View_TMEMConfigurator Master, BGWDelegateArguments context) {
         // Must run after the batch queued by ReadSensorStaticIPMapping_BGW has been processed,
         // and it uses the same wrapper and key filters so each reply it reads was requested.
         var args = context as EthernetBGWDelegateArguments;

         if(null == args)
            return string.Empty;
         foreach(var current in args.wrapperList) {
            if(current is SensorEthernetWrapper sensorWrapper) {
               var swInfo = Master?.GetDeviceProxy(current.Key).SWInfo();
               if(null != swInfo && this.tisf.validSensorKey(current.Key)) {
                  // Only SMU48_SM_MOD units had the client-role parameter requested, so only they
                  // get IsServer updated.
                  if(swInfo.UnitType == UnitType.SMU48_SM_MOD) {
                     this.LoadStaticIPClientsBatchRR_12_Usage_GetValues(swInfo, this.tisf.Sensors[swInfo.Key]);
                  }

                  // Reads maps and clients in the order they were queued (map 0, clients 0, maps 1
                  // and 2, clients 1 and 2), each writing into the tisf SensorSettings for the
                  // key.
                  this.LoadStaticIPMapBatchRR_GetValues(swInfo, this.tisf.Sensors[swInfo.Key], 0);
                  this.LoadStaticIPClientsBatchRR_GetValues(swInfo, this.tisf.Sensors[swInfo.Key], 0);
                  this.LoadStaticIPMapBatchRR_GetValues(swInfo, this.tisf.Sensors[swInfo.Key], 1);
                  this.LoadStaticIPMapBatchRR_GetValues(swInfo, this.tisf.Sensors[swInfo.Key], 2);
                  this.LoadStaticIPClientsBatchRR_GetValues(swInfo, this.tisf.Sensors[swInfo.Key], 1);
                  this.LoadStaticIPClientsBatchRR_GetValues(swInfo, this.tisf.Sensors[swInfo.Key], 2);
               }
            }
         }

         return string.Empty;

      }

      internal bool CheckParameter(int key, int id) {
         // Returns false when no software info is available; otherwise it returns the BatchHelper
         // check for parameter 2025/id at index 1.
         var swInfo = Master?.GetDeviceProxy(key).SWInfo();
         if(null == swInfo)
            return false;

         // The found flag is ignored, so unknown unit types are checked with the fallback values
         // 801 and SMUUserIfcType.
         this.GetFeatureInterface(swInfo, out var tmVersion, out var interfaceID);

         return this.BatchHelper.CheckParameter(swInfo.BusNr, swInfo.DeviceID, 2025, id, 0, MessageType.Request, 1, 0, swInfo, tmVersion, interfaceID);
      }

      internal string SendSensorStaticIPMapping_BGW(View_TMEMConfigurator Master, BGWDelegateArguments context) {
         // Writes the whole ethernet configuration plus static IP maps for each selected sensor,
         // one sensor at a time.
         var args = context as EthernetBGWDelegateArguments;

         if(null == args)
            return string.Empty;
         foreach(var current in args.wrapperList) {
            if(current is SensorEthernetWrapper sensorWrapper) {
               var swInfo = Master?.GetDeviceProxy(current.Key).SWInfo();
               if(null != swInfo && this.tisf.validSensorKey(current.Key)) {
                  // Config mode is switched on before anything is queued and switched off only
                  // after the save command and pause, so the writes land while the device is in
                  // config mode.
                  this.sendSwitchConfigMode(current.Key, true);

                  this.createEthernetBatchRR(swInfo, swInfo.BusNr, 0, current, args.globalEthernetSettings);

                  // Queues activation value 1 (a no-op for unknown unit types), then all three
                  // maps and client entries in the same order the read side uses.
                  this.SendStaticIPMapActivation(swInfo, this.tisf.Sensors[swInfo.Key]);
                  this.SendStaticIPMapBatchRR(swInfo, this.tisf.Sensors[swInfo.Key], 0);
                  this.SendStaticIPClientsBatchRR(swInfo, this.tisf.Sensors[swInfo.Key], 0);
                  this.SendStaticIPMapBatchRR(swInfo, this.tisf.Sensors[swInfo.Key], 1);
                  this.SendStaticIPMapBatchRR(swInfo, this.tisf.Sensors[swInfo.Key], 2);
                  this.SendStaticIPClientsBatchRR(swInfo, this.tisf.Sensors[swInfo.Key], 1);
                  this.SendStaticIPClientsBatchRR(swInfo, this.tisf.Sensors[swInfo.Key], 2);

                  this.SendOptionalSave(swInfo);

                  // Blocks the calling thread for 2 s per sensor. For example, three SMU48 sensors
                  // sleep at least 3 × (2 s + 0.5 s from SendOptionalSave) = 7.5 s.
                  Thread.Sleep(2000);
                  this.sendSwitchConfigMode(current.Key, false);
               }
            }
         }

         return string.Empty;

      }

      private void SendOptionalSave(IDeviceSWInfo swInfo) {
         // Chooses by reported UserIfcID rather than UnitType. Only SMU48 and AMV2 interfaces get
         // the 1000/344 save command, with versions 900 and 200 respectively.
         if((int)swInfo.UserIfcID == (int)InterfaceID.SMU48UserIfcType) {
            // Pauses 500 ms before queueing the save command.
            Thread.Sleep(500);
            this.BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 1000, 344, uint.MaxValue, MessageType.Command, 0, 0, swInfo, 900, InterfaceID.SMU48UserIfcType);
         } else if((int)swInfo.UserIfcID == (int)InterfaceID.AMV2UserIfcType) {
            Thread.Sleep(500);
            this.BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 1000, 344, uint.MaxValue, MessageType.Command, 0, 0, swInfo, 200, InterfaceID.AMV2UserIfcType);
         }
      }

      internal string ResetSensorStaticIPMapping_BGW(View_TMEMConfigurator Master, BGWDelegateArguments context) {
         var args = context as EthernetBGWDelegateArguments;

         if(null == args)
            return string.Empty;
         // Unlike the read and send flows, every wrapper in the list is handled, not only
         // SensorEthernetWrapper entries.
         foreach(var current in args.wrapperList) {
            var swInfo = Master?.GetDeviceProxy(current.Key).SWInfo();
            if(null != swInfo && this.tisf.validSensorKey(current.Key)) {
               this.sendSwitchConfigMode(current.Key, true);

               this.createEthernetBatchRR(swInfo, swInfo.BusNr, 0, current, args.globalEthernetSettings);

               // Writes 0 to the activation parameter and leaves the map entries untouched, so the
               // stored targets remain on the device.
               this.SendStaticIPMapActivation(swInfo, this.tisf.Sensors[swInfo.Key], false);

               Thread.Sleep(2000);
               this.sendSwitchConfigMode(current.Key, false);
            }
         }

         return string.Empty;

      }

      private void createLoadStaticIPMappingBatchRR_Fill(IDeviceSWInfo SWInfo, int bus, int deviceID) {
         if(SWInfo.UnitType == UnitType.SMU48_SM_MOD) {
            // The client-role request uses fixed version 801 and SMUUserIfcType, the same pair
            // LoadStaticIPClientsBatchRR_12_Usage_GetValues reads back.
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2000, 390, 0, MessageType.Request, SWInfo, 801, InterfaceID.SMUUserIfcType);
         }
         this.createLoadStaticIPMapBatchRR_Fill(SWInfo, bus, deviceID, 0);
         this.createLoadStaticIPClientsBatchRR_Fill(SWInfo, bus, deviceID, 0);
         this.createLoadStaticIPMapBatchRR_Fill(SWInfo, bus, deviceID, 1);
         this.createLoadStaticIPMapBatchRR_Fill(SWInfo, bus, deviceID, 2);
         this.createLoadStaticIPClientsBatchRR_Fill(SWInfo, bus, deviceID, 1);
         this.createLoadStaticIPClientsBatchRR_Fill(SWInfo, bus, deviceID, 2);

      }

      private void LoadStaticIPClientsBatchRR_12_Usage_GetValues(IDeviceSWInfo SWInfo, SensorSettings s) {
         int tmVersion = 801;
         var ifc = InterfaceID.SMUUserIfcType;

         object p = null;

         // When a reply is found, Convert.ToBoolean turns any non-zero value into true. If none is
         // found, IsServer keeps its previous value.
         if(this.BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, SWInfo.DeviceID, 2000, 390, ref p, 0, 0, SWInfo, tmVersion, ifc)) {
            s.IsServer = Convert.ToBoolean(p);
         }
      }

      private void createLoadStaticIPMapBatchRR_Fill(IDeviceSWInfo SWInfo, int bus, int deviceID, ushort mapNb) {
         // Queues target client, IP and port (2026/0..2) for the given map index. The version and
         // interface pairs match GetFeatureInterface, and unknown unit types queue nothing, so
         // their later reads find no reply.
         if(SWInfo.UnitType == UnitType.SMU48_SM_MOD) {
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 0, 0u, MessageType.Request, mapNb, 0, SWInfo, 801, InterfaceID.SMUUserIfcType);
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 1, 0u, MessageType.Request, mapNb, 0, SWInfo, 801, InterfaceID.SMUUserIfcType);
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 2, 0u, MessageType.Request, mapNb, 0, SWInfo, 801, InterfaceID.SMUUserIfcType);
         } else if(SWInfo.UnitType == UnitType.SMU_Module) {
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 0, 0u, MessageType.Request, mapNb, 0, SWInfo, 900, InterfaceID.SMU48UserIfcType);
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 1, 0u, MessageType.Request, mapNb, 0, SWInfo, 900, InterfaceID.SMU48UserIfcType);
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 2, 0u, MessageType.Request, mapNb, 0, SWInfo, 900, InterfaceID.SMU48UserIfcType);
         } else if(SWInfo.UnitType == UnitType.AMV2_SM_UST) {
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 0, 0u, MessageType.Request, mapNb, 0, SWInfo, 100, InterfaceID.AMV2UserIfcType_SM_UST);
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 1, 0u, MessageType.Request, mapNb, 0, SWInfo, 100, InterfaceID.AMV2UserIfcType_SM_UST);
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 2, 0u, MessageType.Request, mapNb, 0, SWInfo, 100, InterfaceID.AMV2UserIfcType_SM_UST);
         } else if(SWInfo.UnitType == UnitType.AMV2_SM_MOD) {
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 0, 0u, MessageType.Request, mapNb, 0, SWInfo, 300, InterfaceID.AMV2UserIfcType);
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 1, 0u, MessageType.Request, mapNb, 0, SWInfo, 300, InterfaceID.AMV2UserIfcType);
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 2, 0u, MessageType.Request, mapNb, 0, SWInfo, 300, InterfaceID.AMV2UserIfcType);
         } else if(SWInfo.UnitType == UnitType.AMV2_UST) {
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 0, 0u, MessageType.Request, mapNb, 0, SWInfo, 100, InterfaceID.AMV2UserIfcType_UST);
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 1, 0u, MessageType.Request, mapNb, 0, SWInfo, 100, InterfaceID.AMV2UserIfcType_UST);
            this.BatchHelper.AddUATToBatch(bus, deviceID, 2026, 2, 0u, MessageType.Request, mapNb, 0, SWInfo, 100, InterfaceID.AMV2UserIfcType_UST);
         }


      }

      private void LoadStaticIPMapBatchRR_GetValues(IDeviceSWInfo SWInfo, SensorSettings s, ushort mapNb) {
         // The found flag is ignored. An unknown unit falls back to 801/SMUUserIfcType, finds no
         // reply, and its map fields stay unchanged.
         this.GetFeatureInterface(SWInfo, out var tmVersion, out var ifc);


         object p = null;
         // Each field is updated only when its own reply was found, so a partial answer leaves the
         // other fields as they were.
         if(BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, SWInfo.DeviceID, 2026, 0,ref p, mapNb, 0, SWInfo, tmVersion, ifc)) {
            s.StaticIPMapping[mapNb].TargetClientID = Convert.ToUInt32(p);
            // A client ID of 0 marks the map inactive and any other value marks it active. For
            // example, reply 0 gives MapActive false and reply 5 gives true.
            if(Convert.ToUInt32(p) == uint.MinValue) {
               s.StaticIPMapping[mapNb].MapActive = false;
            } else {
               s.StaticIPMapping[mapNb].MapActive = true;
            }
         }
         if(BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, SWInfo.DeviceID, 2026, 1, ref p, mapNb, 0, SWInfo, tmVersion, ifc)) {
            s.StaticIPMapping[mapNb].TargetIPAddress = IPFromResult(p);
         }
         if(BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, SWInfo.DeviceID, 2026, 2, ref p, mapNb, 0, SWInfo, tmVersion, ifc)) {
            // Convert.ToUInt16 throws OverflowException for a value above 65535, and nothing in
            // this method catches it.
            s.StaticIPMapping[mapNb].TargetPort = Convert.ToUInt16(p);
         }

      }

      /// <summary>
      /// Returns true with the version and interface ID for the five known unit types. Any other
      /// type gets 801 and SMUUserIfcType with false, and only SendStaticIPMapActivation checks
      /// that flag.
      /// </summary>
      private bool GetFeatureInterface(IDeviceSWInfo SWInfo, out int vF, out InterfaceID ifcID) {
         if(SWInfo.UnitType == UnitType.SMU48_SM_MOD) {
            vF = 801;
            ifcID = InterfaceID.SMUUserIfcType;
            return true;
         }
         if(SWInfo.UnitType == UnitType.SMU_Module) {
            vF = 900;
            ifcID = InterfaceID.SMU48UserIfcType;
            return true;
         }
         if(SWInfo.UnitType == UnitType.AMV2_SM_UST) {
            vF = 100;
            ifcID = InterfaceID.AMV2UserIfcType_SM_UST;
            return true;
         }
         if(SWInfo.UnitType == UnitType.AMV2_SM_MOD) {
            vF = 300;
            ifcID = InterfaceID.AMV2UserIfcType;
            return true;
         }
         if(SWInfo.UnitType == UnitType.AMV2_UST) {
            vF = 100;
            ifcID = InterfaceID.AMV2UserIfcType_UST;
            return true;
         }

         vF = 801;
         ifcID = InterfaceID.SMUUserIfcType;
         return false;
      }

      private void SendStaticIPMapBatchRR(IDeviceSWInfo SWInfo, SensorSettings s, ushort mapNb) {
         this.GetFeatureInterface(SWInfo, out var tmVersion, out var ifc);
         // Active maps write client ID, the IP packed by NetworkUtil.IPToUInt, and the port, under
         // the same 2026/0..2 addresses the load reads.
         if(s.StaticIPMapping[mapNb].MapActive) {
            BatchHelper.AddUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2026, 0, s.StaticIPMapping[mapNb].TargetClientID, SmartFrame.Modules.View.SMSCommand.MessageType.ParameterWrite, mapNb, 0, SWInfo, tmVersion, ifc);
            BatchHelper.AddUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2026, 1, NetworkUtil.IPToUInt(s.StaticIPMapping[mapNb].TargetIPAddress), SmartFrame.Modules.View.SMSCommand.MessageType.ParameterWrite, mapNb, 0, SWInfo, tmVersion, ifc);
            BatchHelper.AddUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2026, 2, s.StaticIPMapping[mapNb].TargetPort, SmartFrame.Modules.View.SMSCommand.MessageType.ParameterWrite, mapNb, 0, SWInfo, tmVersion, ifc);
         } else {
            // Inactive maps write zeros to all three fields, so a later read gets client ID 0 and
            // reports the map as inactive, matching what was sent.
            BatchHelper.AddUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2026, 0, 0, SmartFrame.Modules.View.SMSCommand.MessageType.ParameterWrite, mapNb, 0, SWInfo, tmVersion, ifc);
            BatchHelper.AddUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2026, 1, 0, SmartFrame.Modules.View.SMSCommand.MessageType.ParameterWrite, mapNb, 0, SWInfo, tmVersion, ifc);
            BatchHelper.AddUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2026, 2, 0, SmartFrame.Modules.View.SMSCommand.MessageType.ParameterWrite, mapNb, 0, SWInfo, tmVersion, ifc);
         }



      }

      private void SendStaticIPMapActivation(IDeviceSWInfo swInfo, SensorSettings s, bool activationVal = true) {

         // Unknown unit types queue no activation write because the fallback interface is not used
         // here.
         if(GetFeatureInterface(swInfo, out var tmVersion, out var ifc)) {
            // Writes 1 or 0 to 2000/390 at index 0; on SMU48_SM_MOD units this is the same address
            // and interface pair that is read into IsServer.
            BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 2000, 390, (activationVal ? 1 : 0), SmartFrame.Modules.View.SMSCommand.MessageType.ParameterWrite, 0, 0, swInfo, tmVersion, ifc);
         }
      }
      #endregion
   
      #endregion

  }
}
