// Stand-in for VeriStand's waveform streaming API (namespace NationalInstruments.VeriStand.ClientAPI.WaveformStreaming): written from the plug-in's callers; not NI code.
// Registered waveforms are sampled from the gateway's current channel values and delivered, filtered by their stream
// condition, to the registered handlers from a background timer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Code = NationalInstruments.VeriStand.ErrorCode;

namespace NationalInstruments.VeriStand.ClientAPI.WaveformStreaming
{
    /// <summary>Decides which samples of a waveform are streamed.</summary>
    public abstract partial class WaveformStreamCondition
    {
        /// <summary>True if the sample taken <paramref name="time"/> seconds after streaming started is streamed.</summary>
        internal abstract bool Accepts(double time, double value);
    }

    public partial class StreamAllData : WaveformStreamCondition
    {
        internal override bool Accepts(double time, double value) => true;

        public override bool Equals(object obj) => obj is StreamAllData;

        public override int GetHashCode() => 1;
    }

    /// <summary>Streams the first N seconds of every M seconds.</summary>
    public partial class StreamNOfMSeconds : WaveformStreamCondition
    {
        public StreamNOfMSeconds(uint n, uint m)
        {
            N = n;
            M = m;
        }

        public uint N { get; }

        public uint M { get; }

        internal override bool Accepts(double time, double value) => M == 0 ? time < N : time % M < N;

        public override bool Equals(object obj) => obj is StreamNOfMSeconds other && other.N == N && other.M == M;

        public override int GetHashCode() => (int)(N * 397 ^ M);
    }

    public partial class StreamFirstNSeconds : WaveformStreamCondition
    {
        public StreamFirstNSeconds(uint n)
        {
            N = n;
        }

        public uint N { get; }

        internal override bool Accepts(double time, double value) => time < N;

        public override bool Equals(object obj) => obj is StreamFirstNSeconds other && other.N == N;

        public override int GetHashCode() => (int)N;
    }

    /// <summary>Streams samples inside [low, high], or outside it when <see cref="OutOfRange"/> is set.</summary>
    public partial class StreamInRangeDBL : WaveformStreamCondition
    {
        public StreamInRangeDBL(double high, double low, bool outOfRange)
        {
            High = high;
            Low = low;
            OutOfRange = outOfRange;
        }

        public double High { get; }

        public double Low { get; }

        public bool OutOfRange { get; }

        internal override bool Accepts(double time, double value) => (value >= Low && value <= High) != OutOfRange;

        public override bool Equals(object obj) => obj is StreamInRangeDBL other && other.High == High && other.Low == Low && other.OutOfRange == OutOfRange;

        public override int GetHashCode() => High.GetHashCode() ^ Low.GetHashCode() ^ OutOfRange.GetHashCode();
    }

    public partial class WaveformStreamSpecification
    {
        public WaveformStreamSpecification(string waveformPath)
        {
            WaveformPath = waveformPath;
        }

        public string WaveformPath { get; }

        /// <summary>Stream at the acquisition rate instead of <see cref="CustomRate"/>.</summary>
        public bool StreamDataAtAcquisionRate { get; set; } = true;

        /// <summary>Samples per second when not streaming at the acquisition rate.</summary>
        public double CustomRate { get; set; } = 100d;

        public WaveformStreamCondition StreamCondition { get; set; } = new StreamAllData();
    }

    public partial class WaveformDataDBLEventArgs : EventArgs
    {
        public WaveformDataDBLEventArgs(WaveformStreamSpecification specification, double[] data, double secondsSinceEpoch, long offsetFromStartInSamples, double dt)
        {
            WaveformStreamSpecification = specification;
            Data = data;
            SecondsSinceEpoch = secondsSinceEpoch;
            OffsetFromStartInSamples = offsetFromStartInSamples;
            Dt = dt;
        }

        public WaveformStreamSpecification WaveformStreamSpecification { get; }

        public double[] Data { get; }

        /// <summary>Start of streaming, in seconds since 1904-01-01 UTC.</summary>
        public double SecondsSinceEpoch { get; }

        public long OffsetFromStartInSamples { get; }

        public double Dt { get; }
    }

    public partial interface IWaveformStreaming
    {
        Error StartStreamingWaveforms(WaveformStreamSpecification[] waveforms);

        Error StopStreamingWaveforms(WaveformStreamSpecification[] waveforms);

        Error RegisterForDBLWaveformData(WaveformStreamSpecification[] waveforms, EventHandler<WaveformDataDBLEventArgs> callback);

        Error UnregisterForDBLWaveformData(WaveformStreamSpecification[] waveforms, EventHandler<WaveformDataDBLEventArgs> callback);
    }

    internal sealed partial class WaveformStreamingManager : IWaveformStreaming
    {
        /// <summary>Rate used for "acquisition rate" streaming.</summary>
        private const double AcquisitionRate = 1000d;

        private readonly GatewayServer _server;
        private readonly object _sync = new object();
        private readonly Dictionary<string, Stream> _streams = new Dictionary<string, Stream>(StringComparer.OrdinalIgnoreCase);
        private Timer _timer;

        public WaveformStreamingManager(GatewayServer server)
        {
            _server = server;
        }

        public Error StartStreamingWaveforms(WaveformStreamSpecification[] waveforms)
        {
            if (!_server.IsDeployed)
            {
                return GatewayServer.Fail(Code.SystemNotDeployed);
            }
            lock (_sync)
            {
                foreach (var spec in waveforms ?? new WaveformStreamSpecification[0])
                {
                    // In this stub, streaming at the acquisition rate always means a fixed 1000
                    // samples per second, unlike VeriStand, where the rate follows the waveform's
                    // own acquisition.
                    _streams[spec.WaveformPath] = new Stream(spec, spec.StreamDataAtAcquisionRate ? AcquisitionRate : spec.CustomRate);
                }
                _timer = _timer ?? new Timer(_ => Tick(), null, 50, 50);
            }
            return new Error();
        }

        public Error StopStreamingWaveforms(WaveformStreamSpecification[] waveforms)
        {
            lock (_sync)
            {
                foreach (var spec in waveforms ?? new WaveformStreamSpecification[0])
                {
                    if (!_streams.Remove(spec.WaveformPath))
                    {
                        return GatewayServer.Fail(Code.ChannelNotDeployed, "Waveform is not streaming: " + spec.WaveformPath);
                    }
                }
                StopTimerIfIdle();
            }
            return new Error();
        }

        public Error RegisterForDBLWaveformData(WaveformStreamSpecification[] waveforms, EventHandler<WaveformDataDBLEventArgs> callback)
        {
            lock (_sync)
            {
                foreach (var spec in waveforms ?? new WaveformStreamSpecification[0])
                {
                    if (!_streams.TryGetValue(spec.WaveformPath, out var stream))
                    {
                        return GatewayServer.Fail(Code.ChannelNotDeployed, "Waveform is not streaming: " + spec.WaveformPath);
                    }
                    stream.Handlers.Add(callback);
                }
            }
            return new Error();
        }

        public Error UnregisterForDBLWaveformData(WaveformStreamSpecification[] waveforms, EventHandler<WaveformDataDBLEventArgs> callback)
        {
            lock (_sync)
            {
                foreach (var spec in waveforms ?? new WaveformStreamSpecification[0])
                {
                    if (!_streams.TryGetValue(spec.WaveformPath, out var stream))
                    {
                        return GatewayServer.Fail(Code.ChannelNotDeployed, "Waveform is not streaming: " + spec.WaveformPath);
                    }
                    stream.Handlers.Remove(callback);
                }
            }
            return new Error();
        }

        internal void StopAll()
        {
            lock (_sync)
            {
                _streams.Clear();
                StopTimerIfIdle();
            }
        }

        private void StopTimerIfIdle()
        {
            if (_streams.Count == 0)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void Tick()
        {
            var deliveries = new List<Action>();
            lock (_sync)
            {
                foreach (var stream in _streams.Values)
                {
                    // In this stub the channel is read once per tick and Collect repeats that
                    // single value for every sample due, unlike VeriStand, whose waveform data
                    // carries the samples as they were acquired.
                    stream.Collect(this, _server.SampleChannel(stream.Specification.WaveformPath), deliveries);
                }
            }
            foreach (var delivery in deliveries)
            {
                delivery();
            }
        }

        private sealed partial class Stream
        {
            private readonly Stopwatch _clock = Stopwatch.StartNew();
            private readonly double _startSince1904 = GatewayServer.NowSince1904;
            private long _produced;

            public Stream(WaveformStreamSpecification specification, double rate)
            {
                Specification = specification;
                Rate = rate > 0 ? rate : AcquisitionRate;
            }

            public WaveformStreamSpecification Specification { get; }

            public double Rate { get; }

            public List<EventHandler<WaveformDataDBLEventArgs>> Handlers { get; } = new List<EventHandler<WaveformDataDBLEventArgs>>();

            /// <summary>Produces the samples due since the last tick and queues one event per accepted run of samples.</summary>
            public void Collect(object sender, double value, List<Action> deliveries)
            {
                var due = (long)(_clock.Elapsed.TotalSeconds * Rate);
                var dt = 1d / Rate;
                var condition = Specification.StreamCondition ?? new StreamAllData();
                var run = new List<double>();
                long runStart = 0;
                for (var sample = _produced; sample < due; sample++)
                {
                    if (condition.Accepts(sample * dt, value))
                    {
                        if (run.Count == 0)
                        {
                            runStart = sample;
                        }
                        run.Add(value);
                    }
                    else
                    {
                        Queue(sender, run, runStart, dt, deliveries);
                    }
                }
                Queue(sender, run, runStart, dt, deliveries);
                _produced = Math.Max(_produced, due);
            }

            private void Queue(object sender, List<double> run, long start, double dt, List<Action> deliveries)
            {
                if (run.Count == 0)
                {
                    return;
                }
                var args = new WaveformDataDBLEventArgs(Specification, run.ToArray(), _startSince1904, start, dt);
                foreach (var handler in Handlers.ToArray())
                {
                    deliveries.Add(() => handler(sender, args));
                }
                run.Clear();
            }
        }
    }
}
