/*
 * Sends batched status requests for the devices of a View_TMEMConfigurator and writes each answer
 * back to the object that asked for it, and also provides worker base classes that share that
 * master's helpers. TISFStatusBatchHelper turns a map of update targets into StatusRequest
 * objects, runs them as one batch through the inherited UpdateRequests, and then, holding a lock
 * on the master, gives each non-null result and its mask to its target. The three abstract workers
 * keep the master, read its communication and batch helpers on every access, and clear the master
 * when disposed. Both task workers cancel the running batch before their own cancellation whenever
 * the batch helper's synchronizer reports that the worker holds its lock, and the generic worker
 * also does this when it is marked idle.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    /// <summary>
    /// ISFのバッチ処理を命名したクラス。
    /// <para>各TaskWorkerのTask実行中でのみ実行可能。</para>
    /// </summary>
    public class TISFStatusBatchHelper : StatusBatchHelper
    {
        /// <summary>使用するマスターウィンドウの参照を保持するプロパティ。</summary>
        private View_TMEMConfigurator Master { get; set; }
        //---------------------------------------------------------------------
        /// <summary>サポートするトラッキング世代を保持するプロパティ。</summary>
        protected override TMConfiguratorSettings.SupportedTrackingGenerations
            SupportedTrackingGeneration
        {
            get
            {
                // Read from the master's settings on every access, so it follows later changes to
                // the settings; it needs Master to be non-null.
                return this.Master.settings.SupportedTrackingGeneration;
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// 初期化付きの新しいインスタンスを生成するコンストラクタ。
        /// </summary>
        /// <param name="master"></param>
        public TISFStatusBatchHelper(View_TMEMConfigurator master) :
         base(master?.BatchHelper)
        {
            // The base constructor runs first and gets the master's batch helper, or null when
            // master is null, so Master is assigned only after it.
            Master = master;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// 機器のパラメータの初期化を行うメソッド。
        /// </summary>
        public void UpdateDeviceParameter(
            IDictionary<IUpdateByIGetValue,
            Tuple<IDeviceSWInfo, ICollection<Tuple<InterpretationTypes, UInt64>>>>
            order,
            long timeOut = 2000)
        {
            // A null order throws here, outside the try, so this is the only failure that reaches
            // the caller.
            if (order == null)
            {
                throw new ArgumentNullException();
            }
            // Any exception while building, sending or applying the requests is caught and
            // dropped, so the caller gets no error, and targets updated before the failure keep
            // their new values.
            try
            {
                //----------------------------------------------
                Dictionary<StatusRequest, IUpdateByIGetValue> requests
                    = new Dictionary<StatusRequest, IUpdateByIGetValue>();
                // Each value pairs one device with a set of (interpretation type, UInt64) pairs,
                // and each pair becomes one request bound to this target.
                foreach (IUpdateByIGetValue updateTarget in order.Keys)
                {
                    IDeviceSWInfo device = order[updateTarget].Item1;
                    ICollection<Tuple<InterpretationTypes, UInt64>>
                       keyinfos = order[updateTarget].Item2;

                    // An entry with a null device adds no requests, so its target is never
                    // updated.
                    if (device != null)
                    {
                        foreach (var info in keyinfos)
                        {
                            // The indexer is used instead of Add, so a request that equals an
                            // earlier key replaces that key's target instead of throwing, and the
                            // later target wins; the data type comes from the interpretation type,
                            // and the pair's UInt64 is the last argument.
                            requests[new StatusRequest(
                                        device,
                                        info.Item1,
                                        SmartFrame.Modules.DataPro.Commander.StatusBatchHelper.GetDefaultRequestDataType(info.Item1), SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcBase, 0, info.Item2)] = updateTarget;
                        }
                    }
                }

                // Every collected request goes out in one call, waiting up to timeOut (2000 by
                // default).
                UpdateRequests(
                    requests.Keys,
                    timeOut
                );

                // Results are applied while holding a lock on the master object, so these updates
                // cannot interleave with other code that locks the same object.
                lock (Master)
                {
                    foreach (var request in requests.Keys)
                    {
                        // A request that got no result leaves its target unchanged, so targets
                        // keep their old values after a timeout.
                        if (request.Result != null)
                        {
                            // Passes the request's own result and mask to the target it was mapped
                            // to.
                            requests[request].Update(
                                request.Result,
                                request.Mask);
                        }
                    }
                }
            }
            catch
            {
            }
        }
        //---------------------------------------------------------------------
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// 背景処理を命名した抽象クラス。
    /// <para>IsWorkingを制御することにより背景処理を停止する。</para>
    /// </summary>
    public abstract class EasyModeBackgroundWorker : BaseBackgroundWorker
    {
        /// <summary>使用するマスターウィンドウの参照を保持するプロパティ。</summary>
        protected View_TMEMConfigurator Master { get; private set; }
        /// <summary>通信ヘルパーの参照を保持するプロパティ。</summary>
        protected CommunicationHelper ComHelper => Master?.communicationHelper;
        /// <summary>バッチヘルパーの参照を保持するプロパティ。</summary>
        protected SmartFrame.Modules.DataPro.Commander.ParameterBatchHelper BatchHelper => Master?.BatchHelper;
        //---------------------------------------------------------------------
        /// <summary>
        /// 初期化付きの新しいインスタンスを生成するコンストラクタ。
        /// </summary>
        /// <param name="master">View_TMEMConfiguratorの参照。</param>
        public EasyModeBackgroundWorker(View_TMEMConfigurator master) :
         base()
        {
            // ComHelper and BatchHelper are not stored; they are read from this master each time
            // they are used, so they return null once Master is cleared.
            Master = master;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// 背景処理用のリソースを破棄するメソッド。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Master is cleared before the base disposal, so the helper properties return null
            // from this point on.
            Master = null;
            base.Dispose(disposing);
        }

        //---------------------------------------------------------------------
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Taskによる非同期処理を命名した抽象クラス。
    /// </summary>
    public abstract class EasyModeTaskWorker : BaseTaskWorker<bool>
    {
        public static readonly int DelayAfterbatch = 500;
        /// <summary>使用するマスターウィンドウの参照を保持するプロパティ。</summary>
        protected View_TMEMConfigurator Master { get; private set; }
        /// <summary>通信ヘルパーの参照を保持するプロパティ。</summary>
        protected CommunicationHelper ComHelper => Master?.communicationHelper;
        /// <summary>バッチヘルパーの参照を保持するプロパティ。</summary>
        protected SmartFrame.Modules.DataPro.Commander.ParameterBatchHelper BatchHelper => Master?.BatchHelper;

        /// <summary>操作終了状態である場合にtrue</summary>
        public bool IsIdle { get; set; }

        /// <summary>キャンセル状態ではなく、かつ操作終了状態ではない場合にtrueを返すプロパティ。</summary>
        protected bool IsOperating => !IsCancelled && !IsIdle;

        //---------------------------------------------------------------------
        /// <summary>
        /// 初期化付きの新しいインスタンスを生成するコンストラクタ。
        /// </summary>
        /// <param name="master">View_TMEMConfiguratorの参照。</param>
        public EasyModeTaskWorker(View_TMEMConfigurator master) :
         base()
        {
            // Stores the master that ComHelper and BatchHelper read from; a null master makes both
            // return null rather than throw.
            Master = master;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// 実行中の処理にキャンセルを要求するメソッド。
        /// <para>使用する場合はオーバーライドして基底メソッドを
        /// 呼び出す直前にキャンセル操作を実行中の処理に実装すること。</para>
        /// </summary>
        /// <returns>処理が継続する場合にtrue、継続しない場合にfalseを返す。</returns>
        public override bool Cancel()
        {
            // キャンセル時にロックを解放する
            if (this.BatchHelper?.Synchronizer?.HoldsLock(this) == true)
            {
                // The batch is cancelled only when the synchronizer reports that this worker holds
                // the lock, so a batch started by another worker is left running; a null helper or
                // synchronizer skips this step, and the base result is always returned.
                this.BatchHelper?.CancelBatch();
            }
            return base.Cancel();
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// 背景処理用のリソースを破棄するメソッド。
        /// </summary>
        protected override void Dispose(bool dispoing)
        {
            // Master is cleared before the base disposal, so the helper properties return null
            // after disposal.
            if (Master != null)
            {
                Master = null;
            }
            base.Dispose(dispoing);
        }
        //---------------------------------------------------------------------
    }
    //-------------------------------------------------------------------------

    //-------------------------------------------------------------------------
    /// <summary>
    /// 汎用性の高いタスクによる非同期処理を命名した抽象クラス。
    /// </summary>
    public abstract class EasyModeTaskWorker<TResult, TProgress> : BaseTaskWorker<TResult, TProgress>
    {
        /// <summary>
        /// Starts false, so until IsIdle is set, IsOperating depends only on cancellation.
        /// </summary>
        private bool isIdle = false;

        /// <summary>使用するマスターウィンドウの参照を保持するプロパティ。</summary>
        protected View_TMEMConfigurator Master { get; private set; }
        /// <summary>通信ヘルパーの参照を保持するプロパティ。</summary>
        protected CommunicationHelper ComHelper => Master?.communicationHelper;
        /// <summary>バッチヘルパーの参照を保持するプロパティ。</summary>
        protected SmartFrame.Modules.DataPro.Commander.ParameterBatchHelper BatchHelper => Master?.BatchHelper;
        /// <summary>ReceiveInfoHelperの参照を保持するプロパティ。</summary>
        protected SmartFrame.Modules.DataPro.Commander.StatusBatchHelper StatusHelper => Master?.StatusHelper;
        /// <summary>TISF設定の参照を保持するプロパティ。</summary>
        protected TISF.TISFSettings tisf => Master?.settings?.TISF;
        /// <summary>操作終了状態である場合にtrueを返すプロパティ。</summary>
        public bool IsIdle
        {
            get { return isIdle; }
            set
            {
                // The value is stored before the check, and only setting it to true can cancel a
                // batch; setting it to false just stores the value.
                isIdle = value;
                if (IsIdle == true)
                {
                    // Same lock check as in Cancel, so becoming idle releases only a batch this
                    // worker holds.
                    if(this.BatchHelper?.Synchronizer?.HoldsLock(this) == true)
                    {
                        this.BatchHelper?.CancelBatch();
                    }
                }
            }
        }
        /// <summary>キャンセル状態ではなく、かつ操作終了状態ではない場合にtrueを返すプロパティ。</summary>
        protected bool IsOperating => !IsCancelled && !IsIdle;

        //---------------------------------------------------------------------
        /// <summary>
        /// 初期化付きの新しいインスタンスを生成するコンストラクタ。
        /// </summary>
        /// <param name="master">View_TMEMConfiguratorの参照。</param>
        public EasyModeTaskWorker(View_TMEMConfigurator master) :
         base()
        {
            // Master is the only source for ComHelper, BatchHelper, StatusHelper and tisf, which
            // all return null when it is null.
            Master = master;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// 実行中の処理にキャンセルを要求するメソッド。
        /// <para>使用する場合はオーバーライドして基底メソッドを
        /// 呼び出す直前にキャンセル操作を実行中の処理に実装すること。</para>
        /// </summary>
        /// <returns>処理が継続する場合にtrue、継続しない場合にfalseを返す。</returns>
        public override bool Cancel()
        {
            // キャンセル時にロックを解放する
            if (this.BatchHelper?.Synchronizer?.HoldsLock(this) == true)
            {
                // Cancels only a batch whose lock this worker holds, and then returns the base
                // cancellation result.
                this.BatchHelper?.CancelBatch();
            }
            return base.Cancel();
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// 背景処理用のリソースを破棄するメソッド。
        /// </summary>
        protected override void Dispose(bool dispoing)
        {
            // After this, every helper property, including StatusHelper and tisf, returns null.
            Master = null;
            base.Dispose(dispoing);
        }
    }
}
