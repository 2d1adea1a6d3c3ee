/*
 * Drives a PPMU analog path: starting and stopping a channel's signal generator, configuring and
 * streaming waveform captures, analysing points and initialising relays. The generator and capture
 * operations share an Idle/Busy state. Each refuses to run while Busy, sets Busy, sends commands
 * built by the command factory through the context communicator, returns to Idle and reports
 * progress through NotifyMessageChanged on thread-pool tasks. Those three operations catch
 * exceptions, report them as Error notifications and return an empty list or null. A capture first
 * stores a per-channel hardware interval in a dictionary, then a background task reads data groups
 * into an AnalogDataService that the caller pulls from.
 */
using NLog;
using System;
using System.Text;
using System.Threading.Tasks;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Common;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Primitives.Interface;
using System.Collections.Generic;

namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    // 工程模式用于调试查看下达指令是否正常
    public sealed class PpmuAnalog : IAnalog
    {
        /// <summary>
        /// 日志
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region --- Event ---

        /// <summary>
        /// 消息通知
        /// </summary>
        public event EventHandler<AnalogNotifyMessageChangedEventArgs> NotifyMessageChanged;
        /// <summary>
        /// The arguments are captured when this method is called. Handlers then run on the thread
        /// pool, off the caller's thread, and consecutive notifications may be delivered in any
        /// order.
        /// </summary>
        public void OnNotifyMessageChanged(AnalogState analogState, AnalogAction analogAction, NotifyMessageLevel notifyMessageLevel, string msg)
        {
            var args = new AnalogNotifyMessageChangedEventArgs(analogState, analogAction, notifyMessageLevel, msg);
            RaiseEvent(() =>
            {
                NotifyMessageChanged?.Invoke(this, args);
            });
        }

        /// <summary>
        /// A null action is ignored. The task from Task.Run is not awaited, so exceptions thrown by
        /// handlers never reach the caller.
        /// </summary>
        private void RaiseEvent(Action action)
        {
            if (action == null)
                return;

            Task.Run(action);
        }
        #endregion

        #region --- Filed ---
        /// <summary>
        /// Used three ways: as the lower bound of accepted intervals, as the unit of the hardware
        /// sample-interval count, and as the spacing of locally generated waves.
        /// </summary>
        private const int MIN_SAMPLE_INTERVERL_US = 4;
        /// <summary>
        /// Written through SetStatus under _LockObject; checked at the start of the generator and
        /// capture operations.
        /// </summary>
        private AnalogState _AnalogState;
        #endregion

        #region --- Properties ---
        private IPpmuCommandFactory CommandFactory { get; }
        private IFlowRunnerContext Context => CommandFactory.Context;
        /// <summary>
        /// Accepted capture intervals are 4 to 16384 µs; out-of-range requests are clamped to the
        /// nearest bound rather than rejected.
        /// </summary>
        private RangeInt _MaxSampleIntervalTimeRange = new RangeInt { Min = MIN_SAMPLE_INTERVERL_US, Max = 16384 };
        private readonly RangeDouble _DutyRatioRange = new RangeDouble { Min = 0, Max = 1 };
        /// <summary>
        /// Example at the upper bound: 250 kHz sampled every 4 µs gives round(1) = 1 point per
        /// period in the generated wave.
        /// </summary>
        private readonly RangeDouble _AnalogFrequencyRange = new RangeDouble { Min = 250, Max = 250000 };

        // 模拟信号测试时，因采样间隔受硬件限制，硬件参数为实测值，为防止命令被覆盖，锁定采样间隔
        private readonly Dictionary<int, int> _HardwareSampleIntervalChannelNoDic = new Dictionary<int, int>();
        /// <summary>
        /// Guards writes to _AnalogState.
        /// </summary>
        private readonly object _LockObject = new object();

        #endregion

        #region --- Constructors ---
        /// <summary>
        /// Context is read through this factory on every access, so the factory decides which
        /// communicator and configuration are used.
        /// </summary>
        public PpmuAnalog(IPpmuCommandFactory commandFactory)
        {
            CommandFactory = commandFactory;
        }
        #endregion

        #region --- Function ---

        private void SetStatus(AnalogState analogState)
        {
            lock (_LockObject)
            {
                _AnalogState = analogState;
            }
        }

        /// <summary>
        /// Example: offset 1 with amplitude 4 checks 3 and -1 against the force range. Any failed
        /// check throws a Fatal IxvotorException that lists the values and ranges.
        /// </summary>
        private void CheckRange(double frequency, double amplitude, double offset, double dutyRatio)
        {
            var range = Context.FlowConfiguration.PpmuForceRange;
            // Both peaks, offset + amplitude/2 and offset - amplitude/2, are checked against the
            // force range.
            if (!range.IsInRange(amplitude / 2 + offset) || !range.IsInRange(offset - amplitude / 2) || !_AnalogFrequencyRange.IsInRange(frequency) || !_DutyRatioRange.IsInRange(dutyRatio))
                throw new IxvotorException(Level.Fatal, Module.Ppmu, "_20024", null, frequency, amplitude, offset, dutyRatio, _AnalogFrequencyRange, _DutyRatioRange, range);
        }

        /// <summary>
        ///  启动物理通道信号发生器
        /// </summary>
        /// <param name="channelNo"></param>
        public List<Point> StartSignalGenerator(int channelNo, SignalType signalType, double frequency, double amplitude, double offset, double dutyRatio, int periodCount = 10)
        {
            // Stays empty when the call is rejected as busy or fails.
            List<Point> pointList = new List<Point>();
            try
            {
                //状态判断：模拟信号发生器仍在运行，不响应继续执行创建命令，防止框架的多线程并发导致的模拟信号异常
                if (_AnalogState == AnalogState.Busy)
                {
                    string msg = "Current state is busy";
                    OnNotifyMessageChanged(_AnalogState, AnalogAction.StartSignalGenerator, NotifyMessageLevel.Warning, msg);
                    return pointList;
                }
                // Busy is set before validation, so the catch below has to restore Idle when
                // CheckRange throws.
                SetStatus(AnalogState.Busy);

                // A range failure jumps to the catch before any command is sent.
                CheckRange(frequency, amplitude, offset, dutyRatio);

                // 事件通知
                var msgStart = string.Format("{0} Physical channel {1} signal generator start.", DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss.fff"), channelNo);
                OnNotifyMessageChanged(_AnalogState, AnalogAction.StartSignalGenerator, NotifyMessageLevel.Info, msgStart);

                // 下达命令
                var cmds = CommandFactory.GetStartSignalGenneratorConfigCmd(signalType, frequency, amplitude, offset, dutyRatio, channelNo);
                // The reply from Send is discarded here.
                Context.Communicator.Send(cmds);

                // The returned points are computed locally at 4 µs spacing, not read back from
                // hardware. With the default periodCount, 1 kHz yields 2500 points.
                AnalogWaveGenerator generator = new AnalogWaveGenerator(MIN_SAMPLE_INTERVERL_US);
                pointList = generator.GenerateWaveBySignalType(signalType, frequency, amplitude, offset, dutyRatio, periodCount);

                // 更改到空闲状态
                SetStatus(AnalogState.Idle);

                // 事件通知
                var msgEnd = string.Format("{0} Physical channel {1} signal generator end.", DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss.fff"), channelNo);
                // The state is already Idle here, so this notification reports Idle.
                OnNotifyMessageChanged(_AnalogState, AnalogAction.StartSignalGenerator, NotifyMessageLevel.Info, msgEnd);
                // Logs one line per point; 2500 points give 2500 lines.
                if (logger.IsDebugEnabled)
                {
                    StringBuilder builder = new StringBuilder();
                    builder.AppendLine(string.Format("channelNo = {0} StartSignalGenerator points:", channelNo));

                    foreach (var point in pointList)
                    {
                        builder.AppendLine(string.Format("X={0},Y={1}", point.X, point.Y));
                    }
                    string msg = builder.ToString();
                    logger.Debug(msg);
                }
                return pointList;
            }
            catch (Exception ex)
            {
                // Restores Idle for any failure, including a failed range check or send.
                SetStatus(AnalogState.Idle);
                //事件通知
                OnNotifyMessageChanged(_AnalogState, AnalogAction.StartSignalGenerator, NotifyMessageLevel.Error, ex.Message);
            }
            return pointList;
        }

        /// <summary>
        ///  停止物理通道信号发生器
        /// </summary>
        /// <param name="channelNo"></param>
        public void StopSignalGenerator(int channelNo)
        {
            try
            {
                //状态判断：模拟信号发生器仍在运行，不响应继续执行创建命令，防止框架的多线程并发导致的模拟信号异常
                if (_AnalogState == AnalogState.Busy)
                {
                    string msg = "Current state is busy";
                    OnNotifyMessageChanged(_AnalogState, AnalogAction.StopSignalGenerator, NotifyMessageLevel.Warning, msg);
                    return;
                }
                // The same Busy guard as in StartSignalGenerator applies, so a stop arriving
                // during a capture or a start is refused with a warning.
                SetStatus(AnalogState.Busy);

                //指令下达
                var cmds = CommandFactory.GetStopSignalGenneratorCmd(channelNo);
                Context.Communicator.Send(cmds);

                // 更改到空闲状态
                SetStatus(AnalogState.Idle);

                // 事件通知
                var msgEnd = string.Format("{0} Physical channel {1} signal generator stop.", DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss.fff"), channelNo);
                OnNotifyMessageChanged(_AnalogState, AnalogAction.StopSignalGenerator, NotifyMessageLevel.Info, msgEnd);

            }
            catch (Exception ex)
            {
                SetStatus(AnalogState.Idle);
                // 事件通知
                OnNotifyMessageChanged(_AnalogState, AnalogAction.StopSignalGenerator, NotifyMessageLevel.Error, ex.Message);
            }
        }

        /// <summary>
        ///  执行模拟量信号波形图采集
        /// </summary>
        /// <param name="channelNo"></param>
        /// <param name="numberOfSamples"></param>
        /// <param name="intervalUs"></param>
        /// <returns></returns>
        public IPullingAnalogData ExecuteFigureSignalCollection(int channelNo, int numberOfSamples, int intervalUs)
        {
            // Returns null when busy or when configuration fails. Otherwise the service is
            // returned at once while a background task fills it.
            try
            {
                //状态判断：模拟信号发生器仍在运行，不响应继续执行创建命令，防止框架的多线程并发导致的模拟信号异常
                if (_AnalogState == AnalogState.Busy)
                {
                    string msg = "Current state is busy";
                    OnNotifyMessageChanged(_AnalogState, AnalogAction.ExecuteFigureSignalCollection, NotifyMessageLevel.Warning, msg);
                    return null;
                }
                // Busy lasts until the background task ends, so generator calls and other captures
                // are refused for the whole stream.
                SetStatus(AnalogState.Busy);

                // Must run before the dictionary read below, which stores this channel's interval;
                // without it the lookup would throw.
                StartFigureSignalCollectionConfig(channelNo, numberOfSamples, intervalUs);
                AnalogDataService service = new AnalogDataService();
                // Value in 4 µs units, for example 2 for a request of 10 µs.
                var interval = _HardwareSampleIntervalChannelNoDic[channelNo];
                // 做一个异步的方法   
                Task.Run(() =>
                {
                    try
                    {
                        // 事件通知            
                        var msgStart = string.Format("{0} Physical channel {1} execute figure signal collection start.", DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss.fff"), channelNo);
                        // The state is still Busy at this point, so the start notification reports
                        // Busy.
                        OnNotifyMessageChanged(_AnalogState, AnalogAction.ExecuteFigureSignalCollection, NotifyMessageLevel.Info, msgStart);

                        // Group index sent with each read request, starting at 0 and increasing by
                        // one per reply.
                        int j = 0;
                        // 4 * interval turns the stored count back into microseconds rounded down
                        // to a multiple of 4; a request of 10 µs becomes 2 and then 8.
                        var analogDataParser = new AnalogDataParser(4 * interval);
                        while (true)
                        {
                            // 分组读取采集数据
                            var cmd = CommandFactory.GetFigureCollectionValueCmd(channelNo, j);
                            var rcvBuff = Context.Communicator.Send(cmd);

                            // The last-group flag is taken from the same reply before its points
                            // are queued, so the final group's points are queued before Cancel.
                            var isEnd = analogDataParser.IsLastBag(rcvBuff);
                            var data = analogDataParser.GetPointData(rcvBuff);
                            var list = analogDataParser.CalcCollectionData(data);

                            // 推数据到Queue
                            service.AddPointsToQueue(list);

                            if (isEnd) // lastBag
                            {
                                // Cancel after queuing lets Pull hand out the remaining points and
                                // then return null once the queue is empty.
                                service.Cancel();
                                SetStatus(AnalogState.Idle);
                                // 事件通知
                                var msgEnd = string.Format("{0} Physical channel {1} execute figure signal collection end.", DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss.fff"), channelNo);
                                OnNotifyMessageChanged(_AnalogState, AnalogAction.ExecuteFigureSignalCollection, NotifyMessageLevel.Info, msgEnd);
                                break;
                            }
                            j++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure, Cancel stops further queuing and lets the consumer's Pull
                        // return null once the queue drains, instead of returning empty lists
                        // indefinitely.
                        SetStatus(AnalogState.Idle);
                        service.Cancel();
                        logger.Error(ex);
                        // 事件通知
                        OnNotifyMessageChanged(_AnalogState, AnalogAction.ExecuteFigureSignalCollection, NotifyMessageLevel.Error, ex.Message);
                    }
                    finally
                    {
                        // Runs after both the normal and the failed path of the read loop.
                        SetStatus(AnalogState.Idle);
                    }
                });
                return service;
            }
            catch (Exception ex)
            {
                // Reached when configuration or service setup throws, for example a failing Send
                // in StartFigureSignalCollectionConfig.
                SetStatus(AnalogState.Idle);
                // 事件通知
                OnNotifyMessageChanged(_AnalogState, AnalogAction.ExecuteFigureSignalCollection, NotifyMessageLevel.Error, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Uses WindowSize and Stringency from the flow configuration and builds a new analyzer on
        /// each call. This method neither checks nor changes the Idle/Busy state.
        /// </summary>
        public AnalogAnalyzeResult GetAnalogAnalyzeResult(List<Point> points)
        {
            AnalogAnalyzeResult analogAnalyzeResult = new AnalogAnalyzeResult();
            var cfg = this.Context.FlowConfiguration;

            AnalogAnalyzer analogAnalyzer = new AnalogAnalyzer(cfg.WindowSize, cfg.Stringency);
            analogAnalyzeResult = analogAnalyzer.GetAnalogAnalyzeResult(points);

            return analogAnalyzeResult;
        }

        /// <summary>
        /// Builds all commands first and sends them in one batch. This method does not touch the
        /// Idle/Busy state or raise notifications.
        /// </summary>
        public void AnalogInit(RelayMode relayMode)
        {
            var cmds = new List<List<byte>>();

            var channels = new int[] { 1, 17, 9, 25 };
            var relayStates = new RelayState[channels.Length];
            // PMUTMode sets every listed relay to StayOn; any other mode sets them to StayOff.
            var openRelayState = relayMode == Ixvotor.Core.Model.Relay.RelayMode.PMUTMode ? RelayState.StayOn : RelayState.StayOff;
            for (int i = 0; i < channels.Length; i++)
            {
                relayStates[i] = openRelayState;
            }
            // DVCT 开继电器
            var cmdRelayEx = this.Context.Relay.CommandFactory.Hardware.GetRelayCmd(channels, relayStates, true);
            cmds.Add(cmdRelayEx);

            if (relayMode == Ixvotor.Core.Model.Relay.RelayMode.PMUTMode)
            {
                // 配置切401端命令 V
                var analogPins = new int[] { 9, 25 };
                // Forces channels 9 and 25 in VFIL at 0 with the UA current range and the 10 V
                // voltage range, one repeat and no offset.
                var cmdPpmu = this.Context.PPMU.CommandFactory.GetForceCmdsByChannel(analogPins, PpmuMode.VFIL, 0, PpmuIRange.UA, VRange.V10, false, 1, 1920, 0);
                cmds.AddRange(cmdPpmu);
            }

            //  发送
            this.Context.Communicator.Send(cmds);
        }

        /// <summary>
        /// 启动模拟信号波形图采集
        /// </summary>
        /// <param name="channelNo"></param>
        /// <param name="numberOfSamples"></param>
        /// <param name="intervalUs"></param>
        private void StartFigureSignalCollectionConfig(int channelNo, int numberOfSamples, int intervalUs)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug($"Analog before: numberOfSamples={numberOfSamples} intervalUs={intervalUs}");
            }

            // Example: 2 µs is raised to 4 and 20000 µs is lowered to 16384.
            if (!_MaxSampleIntervalTimeRange.IsInRange(intervalUs))
            {
                var min = _MaxSampleIntervalTimeRange.Min;
                var max = _MaxSampleIntervalTimeRange.Max;
                // The clamped value is then divided by 4 with integer division: 4 gives 1, 10
                // gives 2 (8 µs actual), and 16384 gives 4096.
                intervalUs = intervalUs < min ? min : max;
            }

            // 模拟信号采集精度要求高，因此硬件参数为受硬件限制的实测（实际测量）
            // 指令内参数将使用参数而不是硬件限制参数
            var sampleInterval = intervalUs / MIN_SAMPLE_INTERVERL_US;

            // 添加到hardware中
            if (_HardwareSampleIntervalChannelNoDic.ContainsKey(channelNo))
            {
                // Overwrites any earlier value, so the most recent configuration of a channel is
                // the one the capture reads.
                _HardwareSampleIntervalChannelNoDic[channelNo] = sampleInterval;
            }
            else
            {
                _HardwareSampleIntervalChannelNoDic.Add(channelNo, sampleInterval);
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug($"Analog after: numberOfSamples={numberOfSamples} intervalUs={intervalUs} sampleInterval={sampleInterval}");
            }

            // 下达命令
            var cmd = CommandFactory.GetStartFigureCollectionCmd(channelNo, numberOfSamples, sampleInterval);
            // The command carries the count in 4 µs units, not the requested microseconds.
            Context.Communicator.Send(cmd);
        }
        #endregion
    }
}
