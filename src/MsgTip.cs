/*
 * Holds the program's message texts as public static string fields, each starting as an empty
 * string. Nothing in the class assigns them, so each stays empty until other code writes it, and a
 * message read before then shows as blank. All fields are shared across the process and can be
 * read or written from anywhere without locking.
 */
using System.Windows.Controls;

namespace BeldeRio
{
/// <summary>
/// Every member apart from the empty constructor is static, so all readers see the one shared set
/// of texts and an instance adds nothing.
/// </summary>
public class MsgTip
{
        /// <summary>
        /// Does no work; the static fields get their initial values from their initializers when
        /// the type is first used, not from this constructor.
        /// </summary>
        public MsgTip()
        {

        }
        /// <summary>
        /// 消息提示
        /// </summary>
        public static string Servo = "";
        public static string Inverter = "";
        public static string Stopped = "";
        public static string Running = "";
        public static string DeviceConnected = "";
        public static string DeviceDisconnected = "";
        public static string ParaNotSame = "";
        public static string WaveCannotCompare = "";
        public static string FailureGetPara = "";
        public static string SettingSuccess = "";
        public static string ParaReadSuccess = "";
        public static string ParaSettingSuccess = "";
        /// <summary>
        /// Last1stfault through Last6thfault are six separate fields rather than an array, so code
        /// that goes through the fault history has to name each one in turn.
        /// </summary>
        public static string Last1stfault = "";
        public static string Last2ndfault = "";
        public static string Last3thfault = "";
        public static string Last4thfault = "";
        public static string Last5thfault = "";
        public static string Last6thfault = "";
        public static string NoDataToWave = "";
        public static string SingleSampleComplete = "";
        /// <summary>
        /// Reading a field gives the string it holds at that moment; code that copies a message
        /// into a local keeps the old text if the field is changed later.
        /// </summary>
        public static string FreqRange = "";
        public static string ContainCompareWave = "";
        public static string NonDisconnect = "";
        public static string NoPoints = "";
        public static string PositiveEven = "";
        public static string DBNoAdd = "";
        public static string DBAddData = "";
        public static string Frequent = "";
        public static string Amptitude = "";
        public static string ErrorInput = "";
        public static string TimeErrorInput = "";
        public static string ParaCannotWrite = "";
        public static string StopedSetting = "";
        public static string InputValid = "";
        /// <summary>
        /// ValueOutOfRange and the later ValOutOfRange are distinct fields; writing one leaves the
        /// other empty, so both need a value for every message to show.
        /// </summary>
        public static string ValueOutOfRange = "";
        public static string RestartEffect = "";
        public static string SelectCmpFile = "";
        public static string SavedValue = "";
        public static string ParaValue = "";
        public static string DefaultValue = "";
        public static string SelectCmpItem = "";
        public static string SelectSavedFile = "";
        public static string LeftSelectObj = "";
        public static string RightSelectObj = "";
        /// <summary>
        /// ErrorParaInput is separate from ErrorInput and TimeErrorInput above; each starts empty
        /// and is assigned on its own.
        /// </summary>
        public static string ErrorParaInput = "";
        public static string ValOutOfRange = "";
        public static string MotorInRunning = "";
        public static string NonInertiaResult = "";
        public static string InertiaWriteSuccess = "";
        public static string PortError = "";
        public static string SaveSuccess = "";
        public static string Channel = "";
        public static string WillEnter = "";
        public static string Status = "";
        public static string Enter = "";
        public static string WaveWillEnterTrigger = "";
        public static string WaveEnterTrigger = "";
        public static string MoreThan4Series = "";
        public static string NoEquipment = "";
        public static string NoPort = "";
        public static string Disconnected = "";
        public static string SyncCompleted = "";
        public static string SelectFile = "";
        public static string RemainUnchanged = "";
        public static string SystemInfo = "";
        public static string PortOpend = "";
        public static string ObjFirmWare = "";
        public static string OccupiedSpace = "";
        public static string ObjFileErr = "";
        public static string SelectPort = "";
        public static string SelectBaud = "";
        public static string SelectWareType = "";
        public static string SelectUpdateRate = "";
        public static string SelectAddr = "";
        public static string SelectWareFile = "";
        public static string Pause = "";
        /// <summary>
        /// ForcedStopUpdate and the later ForceStopUpdate are two different fields despite their
        /// near-identical names, and each needs its own value.
        /// </summary>
        public static string ForcedStopUpdate = "";
        public static string Start = "";
        public static string OutOfTime = "";
        public static string WareMD5 = "";
        public static string WareReInput = "";
        public static string WareNoMD5ReTrans = "";
        public static string WareReTrans = "";
        public static string TypeResponseError = "";
        public static string CheckCompleted = "";
        public static string WareTransferring = "";
        public static string BusyWait = "";
        public static string WareReDownload = "";
        public static string PackOutofLength = "";
        public static string PackUnacceptable = "";
        public static string MarkZoneUndersize = "";
        public static string PackReceiveState = "";
        public static string StoreError = "";
        public static string CheckFailure = "";
        public static string TransCompletedWaitExit = "";
        public static string UpdateError = "";
        public static string ForcedStopTrans = "";
        public static string FuncNonSupport = "";
        public static string DataAddrLenMismatch = "";
        public static string ValueIllegal = "";
        public static string ReadWriteError = "";
        public static string PriorTaskExist = "";
        public static string NonSupportWareType = "";
        public static string NonSupportWareBaud = "";
        public static string UnknownFunc = "";
        public static string WarningErrorChar = "";
        public static string ReturnErrorChar = "";
        public static string UpdateFinished = "";
        public static string NormalExit = "";
        public static string DataPackError = "";
        public static string TransSuccess = "";
        public static string StartWareTrans = "";
        public static string UpdateCancel = "";
        public static string DeviceUpdating = "";
        public static string NonCancelUpdate = "";
        public static string UserStopTrans = "";
        public static string DeviceErrStopTrans = "";
        public static string WareTransCompletedWaitExit = "";
        public static string UpdateCompleted = "";
        public static string TransCompletedWaitUpdate = "";
        public static string CheckOKWaitTrans = "";
        public static string PortNonClose = "";
        public static string UpdateSuccess = "";
        public static string IsUpdateFirmWare = "";
        /// <summary>
        /// Prompt and SysPrompt, like SystemInfo, are separate fields; a caption set on one is not
        /// seen through the others.
        /// </summary>
        public static string Prompt = "";
        public static string ForceStopUpdate = "";
        public static string SysPrompt = "";
        public static string CheckIsWrite = "";
        public static string Restart = "";
        public static string NonFactoryReset = "";
        /// <summary>
        /// Adding a message means adding another public static field here with an empty
        /// initializer; code that fills the messages must then assign it too, or it reads as blank.
        /// </summary>
        public static string NonWritePara = "";
}
}
