/*
 * Runs firmware upgrades as state machines that advance one step per call. Each call to run or
 * stop first appends any received bytes to a shared buffer. It then either sends one command or
 * parses the reply to the previous one. Even step numbers send and odd ones wait, and WaitCheck
 * links them: it clears the buffer before every send and, on odd steps, counts calls so that a
 * silent peer gets the command resent and, in the end, a timeout. Update frames commands with
 * Modbus_TCP, Device adds a device type, baud rate and address and then polls installation, and
 * Xmodem switches a serial link with a Modbus register write and streams the image as XMODEM-1K
 * blocks; the caller watches progress, status and the returned message.
 */
namespace BeldeRio {
    using System;
    using System.Linq;

    /// <summary>
    /// Base sequence for a target that takes the image itself: query its stored MD5, announce
    /// packet count and size, stream packets, ask which ones arrived, resend the gaps, then verify
    /// size and MD5. Device and Xmodem reuse its fields and WaitCheck and replace run and stop.
    /// </summary>
    internal class Update {
        /// <summary>
        /// Firmware image split into packets (packge.packge), with its MD5, size, packet size,
        /// receive table tab and the index id that picks the packet to send; Dispose disposes it.
        /// </summary>
        protected FWPackge packge;
        /// <summary>
        /// Set when the target reports an MD5 equal to the package's, so the announce carries a
        /// packet count of 0 and step 3 takes a different branch; Device also sets it after a
        /// verified transfer.
        /// </summary>
        protected bool FWState;
        /// <summary>
        /// Scratch array holding either the payload being built or the reply payload from getAck or
        /// dataFind; every step that uses it overwrites it.
        /// </summary>
        protected byte[] cmdBuf;
        /// <summary>
        /// Filled by COMM.Read in WaitCheck; kept across odd steps so a reply can arrive in pieces,
        /// and cleared on every even step before a command goes out.
        /// </summary>
        protected System.Collections.Generic.List<byte> buffer;
        protected WareCommunication COMM;
        /// <summary>
        /// Number of step-5 calls between packets; at 1 the comparison in step 5 succeeds on every
        /// call.
        /// </summary>
        protected const int updataWait = 1;
        /// <summary>
        /// Frames outgoing commands and extracts reply payloads for Update and Device; its
        /// deviceAddr selects the addressee of the next frame.
        /// </summary>
        protected Modbus_TCP protocol;
        /// <summary>
        /// Calls spent on odd steps since the last reset; WaitCheck resends every 80 calls and
        /// gives up past 800.
        /// </summary>
        protected int waitTime;

        /// <summary>
        /// Current state: 0 upward during run, 0xf0 and 0xf1 during stop; an odd value means a
        /// reply is awaited.
        /// </summary>
        protected int step;
        protected int updateSpeed;
        /// <summary>
        /// Set when COMM.Write returns a non-empty text, which the code treats as a failed send.
        /// </summary>
        public bool end { get; set; }
        /// <summary>
        /// Percentage for the caller; 100 marks a finished upgrade, and stop checks it to choose
        /// what to report.
        /// </summary>
        public byte progress { get; protected set; }
        /// <summary>
        /// True while the sequence should keep going; cleared on completion, on any fatal reply and
        /// on timeout.
        /// </summary>
        public bool status { get; protected set; }

        public Update() {
        }

        /// <summary>
        /// Only constructor here that fills the fields; Device and Xmodem set the same fields in
        /// their own constructors. step, waitTime and FWState start at 0 and false, so the first
        /// run call performs step 0.
        /// </summary>
        public Update(FWPackge pack, WareCommunication comm) {
            this.packge = pack;
            this.protocol = new Modbus_TCP();
            this.COMM = comm;
            this.buffer = new System.Collections.Generic.List<byte>(2048);
            this.progress = 0;
            this.status = true;
            this.end = false;
        }

        /// <summary>
        /// Disposes the package and drops the link, protocol and buffer references that run, stop
        /// and WaitCheck depend on, so neither should be called afterwards.
        /// </summary>
        public void Dispose() {
            if (this.packge != null) {
                this.packge.Dispose();
                this.packge = null;
            }
            this.COMM = null;
            this.protocol = null;
            this.buffer = null;
        }

        /// <summary>
        /// Runs at the top of every run and stop step. On an odd step it counts the call; every
        /// 80th call lowers step to the sending step so the command is resent, and once the count
        /// passes 800 it returns false. Trace with no reply: calls 80, 160 … 800 each trigger a
        /// resend (ten in all) and call 880 times out. A resend does not reset waitTime; only the
        /// steps that accept a reply do.
        /// </summary>
        protected bool WaitCheck() {
            this.COMM.Read(this.buffer);
            if (1 == (this.step & 1)) {
                if ((++this.waitTime % 80) == 0) {
                    if (this.waitTime > 800) {
                        return false;
                    }
                    this.step--;
                }
            }
            // Also reached right after a resend lowered step: stale bytes are dropped so the next
            // odd step parses only the reply to the command about to be sent.
            if ((this.step & 1) == 0) {
                this.buffer.Clear();
                return true;
            }
            return true;
        }

        /// <summary>
        /// Performs one step and returns a message to show, or an empty string when there is
        /// nothing new. Odd steps leave step unchanged until a reply is found, so the caller keeps
        /// calling while status is true.
        /// </summary>
        public virtual string run() {
            string str = "";
            if (!this.WaitCheck()) {
                this.status = false;
                return MsgTip.OutOfTime;
            }
            switch (this.step) {
                // Query the target's stored firmware with function 37 and a single 0 byte.
                case 0:
                    this.cmdBuf = new byte[1];
                    this.cmdBuf[0] = 0;
                    // A failed write sets end but still moves on to the waiting step.
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(37, this.cmdBuf)))) {
                        this.end = true;
                    }
                    this.step++;
                    break;

                case 1:
                    this.cmdBuf = this.protocol.getAck(this.buffer);
                    // Replies shorter than two bytes are ignored and waited out. A first byte
                    // other than 0 resends the query; a second byte of 0 means the target holds an
                    // image whose MD5 follows as 32 characters at offset 2.
                    if ((this.cmdBuf != null) && (1 < this.cmdBuf.Length)) {
                        if (this.cmdBuf[0] != 0) {
                            this.step--;
                            str = MsgTip.TypeResponseError;
                            break;
                        }
                        if (this.cmdBuf[1] == 0) {
                            // A match sets FWState, so step 2 announces 0 packets and step 3
                            // finishes without streaming; a mismatch or another code leads on to a
                            // full transfer.
                            if (this.packge.MD5.Equals(StringHelper.ByteToString(this.cmdBuf, 2, 0x20))) {
                                this.FWState = true;
                                str = MsgTip.WareMD5 + "【" + this.packge.MD5 + "】！！！";
                            }
                            else {
                                str = MsgTip.WareReInput;
                            }
                        }
                        else if (1 == this.cmdBuf[1]) {
                            str = MsgTip.WareNoMD5ReTrans;
                        }
                        else {
                            str = MsgTip.WareReTrans;
                        }
                        this.step++;
                        this.waitTime = 0;
                        this.progress = 1;
                        break;
                    }
                    break;

                case 2:
                    // Four bytes: packet count (0 when the target already has this image) at
                    // offset 0 and packet size at offset 2, sent as function 0x21.
                    this.cmdBuf = new byte[4];
                    if (this.FWState) {
                        StringHelper.U16ToByteBig(0, ref this.cmdBuf, 0);
                    }
                    else {
                        StringHelper.U16ToByteBig((ushort)this.packge.packge.Count, ref this.cmdBuf, 0);
                    }
                    StringHelper.U16ToByteBig(this.packge.packSize, ref this.cmdBuf, 2);
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(0x21, this.cmdBuf)))) {
                        this.end = true;
                    }
                    this.step++;
                    break;

                case 3:
                    this.cmdBuf = this.protocol.getAck(this.buffer);
                    // Code 0 either ends at once (FWState: nothing to send, progress 100) or
                    // starts streaming. Code 1 means busy and ends the run. With FWState, any
                    // other code restarts as a full download; without it, the code is reported as
                    // a packet size the target cannot accept.
                    if (this.cmdBuf != null) {
                        if (this.cmdBuf[0] == 0) {
                            if (this.FWState) {
                                str = MsgTip.CheckCompleted;
                                this.progress = 100;
                                this.status = false;
                                break;
                            }
                            str = MsgTip.WareTransferring;
                            this.step++;
                            this.waitTime = 0;
                            this.progress = 2;
                            // UpdateID is called once before the first send so packge.id is set
                            // for step 4.
                            this.packge.UpdateID();
                            break;
                        }
                        if (1 == this.cmdBuf[0]) {
                            str = MsgTip.BusyWait;
                            this.status = false;
                            break;
                        }
                        if (this.FWState) {
                            str = MsgTip.WareReDownload;
                            this.waitTime = 0;
                            this.progress = 2;
                            this.step++;
                            this.packge.UpdateID();
                            break;
                        }
                        str = MsgTip.PackOutofLength + "【" + this.packge.packge[0].Length.ToString() + "】，" + MsgTip.PackUnacceptable;
                        this.status = false;
                    }
                    break;

                case 4:
                    // No per-packet reply is read; step 5 decides what comes next.
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(0x26, this.packge.packge[this.packge.id])))) {
                        this.end = true;
                    }
                    this.step++;
                    break;

                case 5:
                    // With updataWait at 1 this branch runs on every call and resets waitTime, so
                    // WaitCheck's 80-call resend does not fire while streaming.
                    if (updataWait <= ++this.updateSpeed) {
                        this.updateSpeed = 0;
                        // True from UpdateID ends streaming and moves to the receive-state query;
                        // false returns to step 4 to send packge.packge[id].
                        if (this.packge.UpdateID()) {
                            this.step++;
                        }
                        else {
                            this.step--;
                        }
                        // Streaming fills progress from 2 to 82: with 50 packets and id 25,
                        // 25*80/50+2 = 42.
                        this.progress = (byte)(this.packge.id * 80 / this.packge.packge.Count + 2);
                        this.waitTime = 0;
                    }
                    break;

                case 6:
                    // Asks, with function 0x27 and the packet count, which packets the target
                    // received.
                    this.cmdBuf = new byte[2];
                    StringHelper.U16ToByteBig((ushort)this.packge.packge.Count, ref this.cmdBuf, 0);
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(0x27, this.cmdBuf)))) {
                        this.end = true;
                    }
                    this.step++;
                    break;

                case 7:
                    this.cmdBuf = this.protocol.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        if (this.cmdBuf[0] == 0) {
                            // The reply must be longer than tab because its first byte is the
                            // status; the bytes after it are copied into tab, then IDClearn and
                            // UpdateID work on it.
                            if (this.cmdBuf.Length <= this.packge.tab.Length) {
                                str = MsgTip.MarkZoneUndersize;
                                this.status = false;
                                break;
                            }
                            Array.Copy(this.cmdBuf, 1, this.packge.tab, 0, this.packge.tab.Length);
                            this.packge.IDClearn();
                            str = MsgTip.PackReceiveState;
                            // True goes on to verification at progress 98 (0x62); false steps back
                            // three to step 4, so the packets chosen by id are streamed again and
                            // the query repeats.
                            if (this.packge.UpdateID()) {
                                this.step++;
                                this.progress = 0x62;
                                this.waitTime = 0;
                                break;
                            }
                            this.step -= 3;
                            break;
                        }
                        str = MsgTip.StoreError;
                        this.status = false;
                    }
                    break;

                case 8:
                    // Verification payload: the image size as four bytes from U32ToByteBig
                    // followed by the bytes of the MD5 string, sent as function 40.
                    this.cmdBuf = new byte[4];
                    StringHelper.U32ToByteBig((uint)this.packge.size, ref this.cmdBuf, 0);
                    this.cmdBuf = this.cmdBuf.Concat(StringHelper.StringToByte(this.packge.MD5)).ToArray();
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(40, this.cmdBuf)))) {
                        this.end = true;
                    }
                    this.step++;
                    break;

                case 9:
                    this.cmdBuf = this.protocol.getAck(this.buffer);
                    // Either answer ends the sequence by clearing status; only code 0 reports
                    // success and sets progress 100.
                    if (this.cmdBuf != null) {
                        if (this.cmdBuf[0] == 0) {
                            str = MsgTip.CheckCompleted;
                            this.progress = 100;
                        }
                        else {
                            str = MsgTip.CheckFailure;
                        }
                        this.status = false;
                    }
                    break;

                // Any step value not handled above ends the run.
                default:
                    this.status = false;
                    break;
            }
            return str;
        }

        /// <summary>
        /// Ends the session one call at a time, returning true when done with the text to show in
        /// msg. The first call from any run step lands in default, which moves to 0xf0 and returns
        /// false. The next call sends function 0x29 with a reason byte, and 0xf1 waits for any
        /// reply. WaitCheck still applies, so an unanswered 0xf1 falls back to 0xf0 and resends.
        /// </summary>
        public virtual bool stop(ref string msg) {
            string str = "";
            if (!this.WaitCheck()) {
                this.status = false;
                msg = MsgTip.OutOfTime;
                return true;
            }
            switch (this.step) {
                case 0xf0:
                    this.cmdBuf = new byte[1];
                    // Reason byte: 0 after a completed upgrade, 1 when run has already stopped
                    // with status false, 2 when run is still going and the caller cuts it short.
                    if (this.progress == 100) {
                        str = MsgTip.TransCompletedWaitExit;
                        this.cmdBuf[0] = 0;
                    }
                    else if (!this.status) {
                        str = MsgTip.UpdateError;
                        this.cmdBuf[0] = 1;
                    }
                    else {
                        str = MsgTip.ForcedStopTrans;
                        this.cmdBuf[0] = 2;
                    }
                    // On a send failure msg keeps Write's text and the stop counts as finished.
                    if ("" != (msg = this.COMM.Write(this.protocol.dataPackge(0x29, this.cmdBuf)))) {
                        this.end = true;
                        return true;
                    }
                    msg = str;
                    this.step++;
                    break;
                case 0xf1:
                    this.cmdBuf = this.protocol.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        return true;
                    }
                    break;

                default:
                    this.step = 240;
                    break;
            }
            return false;
        }
    }
    /// <summary>
    /// Upgrades a device reached through the target. It adds device type, baud rate and address to
    /// the announce, addresses packets to 0xff, and after verification hands over and polls
    /// installation. Transfer keeps progress below 50 and installation fills 50 to 100.
    /// </summary>
    internal class Device : Update {
        /// <summary>
        /// Baud rate in bits per second, sent divided by 100, so 9600 goes out as 96.
        /// </summary>
        private int bandrate;
        /// <summary>
        /// Placed in protocol.deviceAddr for the announce (0x22) and the progress query (0x23);
        /// packets and the hand-over use 0xff.
        /// </summary>
        private byte commAddr;
        private byte type;
        /// <summary>
        /// Fills the same fields as Update's two-argument constructor plus the device settings.
        /// </summary>
        public Device(FWPackge pack, WareCommunication comm, byte type, byte addr, int br) {
            this.packge = pack;
            this.protocol = new Modbus_TCP();
            this.COMM = comm;
            this.buffer = new System.Collections.Generic.List<byte>(2048);
            this.progress = 0;
            this.status = true;
            this.end = false;
            this.type = type;
            this.bandrate = br;
            this.commAddr = addr;
        }

        /// <summary>
        /// Same send-and-wait cadence as Update.run. The query carries 1 and expects 1 back, and
        /// the announce is function 0x22. A verified transfer continues at step 10 instead of
        /// finishing, and steps 10 to 13 hand over and watch installation.
        /// </summary>
        public override string run() {
            string str = "";
            if (!this.WaitCheck()) {
                this.status = false;
                return MsgTip.OutOfTime;
            }
            switch (this.step) {
                case 0:
                    this.cmdBuf = new byte[1];
                    this.cmdBuf[0] = 1;
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(0x25, this.cmdBuf)))) {
                        this.end = true;
                    }
                    this.step++;
                    break;

                case 1:
                    this.cmdBuf = this.protocol.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        // The first reply byte must echo the 1 sent in step 0; otherwise the query
                        // is resent.
                        if (1 != this.cmdBuf[0]) {
                            this.step--;
                            str = MsgTip.TypeResponseError;
                            break;
                        }
                        if (this.cmdBuf[1] == 0) {
                            if (this.packge.MD5.Equals(StringHelper.ByteToString(this.cmdBuf, 2, 0x20))) {
                                this.FWState = true;
                                str = MsgTip.WareMD5 + "【" + this.packge.MD5 + "】。数采器将升级逆变器！！！";
                            }
                            else {
                                str = MsgTip.WareReInput;
                            }
                        }
                        else if (1 == this.cmdBuf[1]) {
                            str = MsgTip.WareNoMD5ReTrans;
                        }
                        else {
                            str = MsgTip.WareReTrans;
                        }
                        this.step++;
                        this.progress = 1;
                        this.waitTime = 0;
                    }
                    break;

                case 2:
                    // Seven bytes: device type, baud/100, packet count (0 when the device image is
                    // already there) and packet size; 115200 baud is sent as 1152.
                    this.cmdBuf = new byte[7];
                    this.cmdBuf[0] = this.type;
                    StringHelper.U16ToByteBig((ushort)(this.bandrate / 0x64), ref this.cmdBuf, 1);
                    if (this.FWState) {
                        StringHelper.U16ToByteBig(0, ref this.cmdBuf, 3);
                    }
                    else {
                        StringHelper.U16ToByteBig((ushort)this.packge.packge.Count, ref this.cmdBuf, 3);
                    }
                    StringHelper.U16ToByteBig(this.packge.packSize, ref this.cmdBuf, 5);
                    // deviceAddr stays set on protocol between frames, so each step that needs a
                    // different addressee sets it before sending: here the device address, 0xff in
                    // steps 4 and 10, the device address again in step 12.
                    this.protocol.deviceAddr = this.commAddr;
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(0x22, this.cmdBuf)))) {
                        this.end = true;
                    }
                    this.step++;
                    break;

                case 3:
                    this.cmdBuf = this.protocol.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        if (this.cmdBuf[0] == 0) {
                            // Matching MD5: streaming and verification are skipped and the run
                            // jumps to step 10 at progress 50.
                            if (this.FWState) {
                                str = "数采器正在升级逆变器固件！！";
                                this.step = 10;
                                this.progress = 50;
                                break;
                            }
                            str = MsgTip.WareTransferring;
                            this.step++;
                            this.progress = 2;
                            this.waitTime = 0;
                            this.packge.UpdateID();
                            break;
                        }
                        if (1 == this.cmdBuf[0]) {
                            str = MsgTip.BusyWait;
                            this.status = false;
                            break;
                        }
                        if (this.FWState) {
                            str = MsgTip.WareReDownload;
                            this.step++;
                            this.progress = 2;
                            this.waitTime = 0;
                            this.packge.UpdateID();
                            break;
                        }
                        str = "数据包长度过大【" + this.packge.packge[0].Length.ToString() + "】，设备无法接受，升级中断……";
                        this.status = false;
                    }
                    break;

                case 4:
                    this.protocol.deviceAddr = 0xff;
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(0x26, this.packge.packge[this.packge.id])))) {
                        this.end = true;
                    }
                    this.step++;
                    break;

                case 5:
                    if (updataWait <= ++this.updateSpeed) {
                        this.updateSpeed = 0;
                        if (this.packge.UpdateID()) {
                            this.step++;
                        }
                        else {
                            this.step--;
                        }
                        // Streaming fills progress from 2 to 42: 100 packets at id 50 give
                        // 50*40/100+2 = 22.
                        this.progress = (byte)(this.packge.id * 40 / this.packge.packge.Count + 2);
                        this.waitTime = 0;
                    }
                    break;

                case 6:
                    this.cmdBuf = new byte[2];
                    StringHelper.U16ToByteBig((ushort)this.packge.packge.Count, ref this.cmdBuf, 0);
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(0x27, this.cmdBuf)))) {
                        this.end = true;
                    }
                    this.step++;
                    break;

                case 7:
                    this.cmdBuf = this.protocol.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        if (this.cmdBuf[0] == 0) {
                            if (this.cmdBuf.Length <= this.packge.tab.Length) {
                                str = MsgTip.MarkZoneUndersize;
                                this.status = false;
                                break;
                            }
                            Array.Copy(this.cmdBuf, 1, this.packge.tab, 0, this.packge.tab.Length);
                            this.packge.IDClearn();
                            str = MsgTip.PackReceiveState;
                            if (this.packge.UpdateID()) {
                                this.step++;
                                // 0x30 is 48, just below the 50 set once verification passes.
                                this.progress = 0x30;
                                this.waitTime = 0;
                                break;
                            }
                            this.step -= 3;
                            break;
                        }
                        str = MsgTip.StoreError;
                        this.status = false;
                    }
                    break;

                case 8:
                    this.cmdBuf = new byte[4];
                    StringHelper.U32ToByteBig((uint)this.packge.size, ref this.cmdBuf, 0);
                    this.cmdBuf = this.cmdBuf.Concat(StringHelper.StringToByte(this.packge.MD5)).ToArray();
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(40, this.cmdBuf)))) {
                        // Here a failed send clears status instead of setting end.
                        this.status = false;
                    }
                    this.step++;
                    break;

                case 9:
                    this.cmdBuf = this.protocol.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        // Code 0 sets FWState, which makes step 10 send 0 and routes stop to its
                        // cancel branch. Any other code reports failure and stays on step 9, where
                        // WaitCheck's resend and timeout still apply.
                        if (this.cmdBuf[0] == 0) {
                            str = MsgTip.CheckCompleted;
                            this.FWState = true;
                            this.step++;
                            this.progress = 50;
                            this.waitTime = 0;
                        }
                        else {
                            str = MsgTip.CheckFailure;
                        }
                    }
                    break;

                case 10:
                    // Hand-over byte from FWState, sent as function 0x29 to 0xff.
                    this.cmdBuf = new byte[1];
                    if (this.FWState) {
                        this.cmdBuf[0] = 0;
                    }
                    else {
                        this.cmdBuf[0] = 1;
                    }
                    this.protocol.deviceAddr = 0xff;
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(0x29, this.cmdBuf)))) {
                        this.status = false;
                    }
                    this.step++;
                    break;

                case 11:
                    this.cmdBuf = this.protocol.getAck(this.buffer);
                    // Any reply is accepted; its content is not checked.
                    if (this.cmdBuf != null) {
                        str = MsgTip.TransCompletedWaitUpdate;
                        this.step++;
                        this.waitTime = 0;
                    }
                    break;

                case 12:
                    // Empty-payload function 0x23 to the device address asks for installation
                    // progress.
                    this.cmdBuf = new byte[0];
                    this.protocol.deviceAddr = this.commAddr;
                    if ("" != (str = this.COMM.Write(this.protocol.dataPackge(0x23, this.cmdBuf)))) {
                        this.status = false;
                    }
                    this.step++;
                    break;

                case 13:
                    this.cmdBuf = this.protocol.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        // 0xff and 100 both mean done. A value under 100 maps onto 50 to 100, so
                        // 60 gives 50 + 30 = 80. step stays 13 with waitTime reset, so after 80
                        // more calls WaitCheck drops to 12 and the query is resent, making a
                        // polling cycle. Values 101 to 254 end the run with an error.
                        if (0xff == this.cmdBuf[0]) {
                            str = MsgTip.UpdateCompleted;
                            this.progress = 100;
                            this.status = false;
                        }
                        else if (100 == this.cmdBuf[0]) {
                            str = MsgTip.UpdateCompleted;
                            this.progress = 100;
                            this.status = false;
                        }
                        else if (100 > this.cmdBuf[0]) {
                            this.progress = (byte)(50 + (this.cmdBuf[0] >> 1));
                            this.step = 13;
                            this.waitTime = 0;
                        }
                        else {
                            str = "设备返回值异常[" + this.cmdBuf[0].ToString() + "]";
                            this.status = false;
                        }
                    }
                    break;

                case 14:
                    // Returns to step 12 so the progress query is sent again.
                    this.step = 12;
                    break;

                case 15:
                    // Leaves all state unchanged and sends nothing.
                    break;
            }
            return str;
        }

        /// <summary>
        /// Returns true at once when installation has finished. Before FWState is set it works like
        /// Update.stop, but sends 0x29 to 0xff and leaves end alone on a failed write. Once FWState
        /// is set it instead sends function 0x24 with 1 and reports from the reply code whether
        /// installation was cancelled (0), is already running (1) or cannot be cancelled.
        /// </summary>
        public override bool stop(ref string msg) {
            string str = "";
            if (!this.WaitCheck()) {
                this.status = false;
                msg = MsgTip.OutOfTime;
                return true;
            }
            if (100 == this.progress) {
                return true;
            }
            if (!this.FWState) {
                switch (this.step) {
                    case 0xf0:
                        this.cmdBuf = new byte[1];
                        if (this.progress == 100) {
                            str = MsgTip.WareTransCompletedWaitExit;
                            this.cmdBuf[0] = 0;
                        }
                        else if (!this.status) {
                            str = MsgTip.DeviceErrStopTrans;
                            this.cmdBuf[0] = 1;
                        }
                        else {
                            str = MsgTip.UserStopTrans;
                            this.cmdBuf[0] = 2;
                        }
                        this.protocol.deviceAddr = 0xff;
                        if ("" != (msg = this.COMM.Write(this.protocol.dataPackge(0x29, this.cmdBuf)))) {
                            return true;
                        }
                        msg = str;
                        this.step++;
                        break;

                    case 0xf1:
                        this.cmdBuf = this.protocol.getAck(this.buffer);
                        if (this.cmdBuf != null) {
                            return true;
                        }
                        break;

                    default:
                        this.step = 240;
                        break;
                }
            }
            else {
                switch (this.step) {
                    case 0xf0:
                        this.cmdBuf = new byte[1];
                        this.cmdBuf[0] = 1;
                        if ("" != (msg = this.COMM.Write(this.protocol.dataPackge(0x24, this.cmdBuf)))) {
                            return true;
                        }
                        this.step++;
                        break;
                    case 0xf1:
                        this.cmdBuf = this.protocol.getAck(this.buffer);
                        if (this.cmdBuf != null) {
                            if (this.cmdBuf[0] == 0) {
                                msg = MsgTip.UpdateCancel;
                            }
                            else {
                                msg = (1 == this.cmdBuf[0]) ? MsgTip.DeviceUpdating : MsgTip.NonCancelUpdate;
                            }
                            return true;
                        }
                        break;

                    default:
                        this.step = 240;
                        break;
                }
            }
            return false;
        }
    }


    /// <summary>
    /// Upgrade over an RS232 link. A Modbus write at the current baud rate carries the device type
    /// and the transfer baud rate; the image then goes out as XMODEM-1K blocks with per-block
    /// ACK/NAK handling. COMM must be an RS232, since every baud change casts it.
    /// </summary>
    internal class Xmodem : Update {
        private byte type;
        /// <summary>
        /// Baud rate for the Modbus request.
        /// </summary>
        private int srcBR;
        /// <summary>
        /// Baud rate for the XMODEM transfer, also sent to the target divided by 100.
        /// </summary>
        private int trgBR;
        /// <summary>
        /// Chooses what steps 0 and 1 do: 1 after the Modbus request went out (expect a Modbus
        /// reply), 0 after switching straight to trgBR (expect the XMODEM 'C').
        /// </summary>
        private byte cmdStatus;

        /// <summary>
        /// The address goes into a static member of Modbus, so it affects every user of that class;
        /// protocol stays null because this variant frames with Modbus and _1K_Xmodem.
        /// </summary>
        public Xmodem(FWPackge pack, WareCommunication comm, byte type, byte addr, int br, int updateBR) {
            this.packge = pack;
            this.COMM = comm;
            BeldeRio.Comnunication.Modbus.Addr = addr;
            this.buffer = new System.Collections.Generic.List<byte>(2048);
            this.progress = 0;
            this.status = true;
            this.end = false;
            this.type = type;
            this.trgBR = updateBR;
            this.srcBR = br;
        }

        /// <summary>
        /// A timeout in step 1 returns to step 0, which alternates two attempts. With cmdStatus 0
        /// it sends the Modbus request at srcBR and sets cmdStatus to 1. With cmdStatus 1 it only
        /// switches to trgBR and sets cmdStatus to 0, so the next wait listens for 'C' at the
        /// transfer rate. Trace: request sent, 80 silent calls, switch to trgBR and wait for 'C',
        /// 80 more silent calls, request sent again at srcBR.
        /// </summary>
        public override string run() {
            string str = "";
            if (!this.WaitCheck()) {
                this.status = false;
                return MsgTip.OutOfTime;
            }
            switch (this.step) {
                case 0:
                    if (this.cmdStatus == 0) {
                        ((RS232)this.COMM).bandRateChange(this.srcBR);
                        this.cmdStatus = 1;
                        // Payload laid out as a Modbus function 0x10 (write multiple registers)
                        // request: start register in bytes 0 and 1, quantity 2, byte count 4, then
                        // the registers type and trgBR/100.
                        this.cmdBuf = new byte[9];
                        this.cmdBuf[0] = 4;
                        this.cmdBuf[1] = 0x38;
                        this.cmdBuf[2] = 0;
                        this.cmdBuf[3] = 2;
                        this.cmdBuf[4] = 4;
                        StringHelper.U16ToByteBig(this.type, ref this.cmdBuf, 5);
                        StringHelper.U16ToByteBig((ushort)(this.trgBR / 0x64), ref this.cmdBuf, 7);
                        this.cmdBuf = BeldeRio.Comnunication.Modbus.dataPack(0x10, this.cmdBuf);
                        if ("" != (str = this.COMM.Write(this.cmdBuf))) {
                            this.end = true;
                        }
                    }
                    else {
                        ((RS232)this.COMM).bandRateChange(this.trgBR);
                        this.cmdStatus = 0;
                    }
                    this.step++;
                    break;

                case 1:
                    if (1 == this.cmdStatus) {
                        this.cmdBuf = BeldeRio.Comnunication.Modbus.dataFind(this.buffer);
                        if (this.cmdBuf != null) {
                            // A function byte without bit 0x80 is a normal Modbus response and
                            // moves on. With the bit set, cmdBuf[2] is the exception code; it is
                            // mapped to a message and the upgrade ends.
                            if (0x80 != (this.cmdBuf[1] & 0x80)) {
                                this.step++;
                                this.progress = 1;
                                this.waitTime = 0;
                                break;
                            }
                            if (1 == this.cmdBuf[2]) {
                                str = MsgTip.FuncNonSupport;
                            }
                            else if (2 == this.cmdBuf[2]) {
                                str = MsgTip.DataAddrLenMismatch;
                            }
                            else if (3 == this.cmdBuf[2]) {
                                str = MsgTip.ValueIllegal;
                            }
                            else if (4 == this.cmdBuf[2]) {
                                str = MsgTip.ReadWriteError;
                            }
                            else if (6 == this.cmdBuf[2]) {
                                str = MsgTip.PriorTaskExist;
                            }
                            else if (7 == this.cmdBuf[2]) {
                                str = MsgTip.NonSupportWareType;
                            }
                            else if (8 == this.cmdBuf[2]) {
                                str = MsgTip.NonSupportWareBaud;
                            }
                            else {
                                str = MsgTip.UnknownFunc;
                            }
                            this.status = false;
                            break;
                        }
                        break;
                    }
                    // cmdStatus 0: the link is already at trgBR, so the code looks for the
                    // receiver's 'C' (0x43); any other byte is reported and the wait goes on.
                    this.cmdBuf = _1K_Xmodem.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        if (0x43 == this.cmdBuf[0]) {
                            this.step++;
                            this.progress = 1;
                            this.waitTime = 0;
                            break;
                        }
                        str = MsgTip.WarningErrorChar + "[" + StringHelper.HexToString(this.cmdBuf) + "]";
                    }
                    break;

                case 2:
                    ((RS232)this.COMM).bandRateChange(this.trgBR);
                    this.step++;
                    break;

                case 3:
                    // A 'C' at the new rate starts the first block; UpdateID is called once here
                    // to set packge.id.
                    this.cmdBuf = _1K_Xmodem.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        if (0x43 == this.cmdBuf[0]) {
                            str = MsgTip.StartWareTrans;
                            this.step++;
                            this.progress = 2;
                            this.waitTime = 0;
                            this.packge.UpdateID();
                            break;
                        }
                        str = MsgTip.ReturnErrorChar + "[" + StringHelper.HexToString(this.cmdBuf) + "]";
                    }
                    break;

                case 4:
                    // Block header 2 with block number (byte)id; the cast keeps the low 8 bits, so
                    // id 257 goes out as 1.
                    if ("" != (str = this.COMM.Write(_1K_Xmodem.dataPack(2, (byte)this.packge.id, this.packge.packge[this.packge.id], FirmwareUpdate.packSize)))) {
                        this.end = true;
                    }
                    this.step++;
                    break;

                case 5:
                    this.cmdBuf = _1K_Xmodem.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        // ACK (6) advances the block, CAN (0x18) ends the run, and NAK (0x15) or
                        // any other byte returns to step 4 to resend packge.packge[id]. Progress
                        // runs 2 to 99: 40 blocks at id 20 give 20*97/40+2 = 50.
                        if (6 == this.cmdBuf[0]) {
                            if (this.packge.UpdateID()) {
                                this.step++;
                            }
                            else {
                                this.step--;
                            }
                            this.progress = (byte)(((this.packge.id * 0x61) / this.packge.packge.Count) + 2);
                        }
                        else if (0x18 == this.cmdBuf[0]) {
                            str = MsgTip.ForcedStopTrans;
                            this.status = false;
                        }
                        else if (0x15 == this.cmdBuf[0]) {
                            str = MsgTip.DataPackError;
                            this.step--;
                        }
                        else {
                            str = MsgTip.ReturnErrorChar + "[" + StringHelper.HexToString(this.cmdBuf) + "]";
                            this.step--;
                        }
                        this.waitTime = 0;
                    }
                    break;

                case 6:
                    this.cmdBuf = new byte[1];
                    // EOT (4) marks the end of the data.
                    this.cmdBuf[0] = 4;
                    if ("" != (str = this.COMM.Write(this.cmdBuf))) {
                        this.end = true;
                    }
                    this.step++;
                    break;

                case 7:
                    this.cmdBuf = _1K_Xmodem.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        // ACK finishes at 100, NAK resends EOT, and CAN or any other byte ends
                        // with an error.
                        if (6 == this.cmdBuf[0]) {
                            str = MsgTip.TransSuccess;
                            this.progress = 100;
                            this.status = false;
                            break;
                        }
                        if (0x18 == this.cmdBuf[0]) {
                            str = MsgTip.ForcedStopTrans;
                            this.status = false;
                            break;
                        }
                        if (0x15 == this.cmdBuf[0]) {
                            str = MsgTip.DataPackError;
                            this.step--;
                            break;
                        }
                        str = MsgTip.ReturnErrorChar + "[" + StringHelper.HexToString(this.cmdBuf) + "]";
                        this.status = false;
                    }
                    break;
            }
            return str;
        }

        /// <summary>
        /// Nothing is sent when progress is 100 (already done) or 0 (reported as UpdateFinished);
        /// both checks come before WaitCheck reads the link. Otherwise 0xf0 sends the single byte 3
        /// and 0xf1 waits. Any reply ends the stop, and NormalExit is set only after an ACK for
        /// which UpdateID returns true.
        /// </summary>
        public override bool stop(ref string msg) {
            if (100 == this.progress) {
                return true;
            }
            if (this.progress == 0) {
                msg = MsgTip.UpdateFinished;
                return true;
            }
            if (!this.WaitCheck()) {
                this.status = false;
                msg = MsgTip.OutOfTime;
                return true;
            }
            switch (this.step) {
                case 0xf0:
                    this.cmdBuf = new byte[1];
                    this.cmdBuf[0] = 3;
                    if ("" != (msg = this.COMM.Write(this.cmdBuf))) {
                        return true;
                    }
                    this.step++;
                    break;

                case 0xf1:
                    this.cmdBuf = _1K_Xmodem.getAck(this.buffer);
                    if (this.cmdBuf != null) {
                        if (6 == this.cmdBuf[0]) {
                            if (this.packge.UpdateID()) {
                                msg = MsgTip.NormalExit;
                            }
                        }
                        else {
                            msg = MsgTip.ReturnErrorChar;
                        }
                        return true;
                    }
                    break;

                default:
                    this.step = 240;
                    break;
            }
            return false;
        }
    }
}
