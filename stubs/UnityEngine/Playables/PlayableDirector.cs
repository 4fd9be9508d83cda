// Stand-in for UnityEngine.Playables.PlayableDirector (the engine stand-in, not Unity): a timeline
// of `duration` seconds of simulated time whose signals are actions the host adds with AddSignal.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableDirector : Behaviour
    {
        private readonly List<(double time, Action action)> m_signals = new List<(double, Action)>();
        private int m_next, m_generation;
        private double m_timeBase, m_playStart;

        public event Action<PlayableDirector> played, paused, stopped;

        /// <summary>Length of the timeline in seconds (host-set; Unity reads it from the asset).</summary>
        public double duration { get; set; }
        public PlayState state { get; private set; }
        public double time => state == PlayState.Playing ? Math.Min(m_timeBase + Time.time - m_playStart, duration) : m_timeBase;

        /// <summary>Host API: the action runs when playback passes the time, as a signal receiver's reaction would.</summary>
        public void AddSignal(double time, Action action)
        {
            int i = m_signals.FindLastIndex(s => s.time <= time) + 1;
            m_signals.Insert(i, (time, action));
        }

        /// <summary>Plays from the current time (0 after a stop); signals fire in order, then the director stops at the end.</summary>
        public void Play()
        {
            if (state == PlayState.Playing) return;
            m_playStart = Time.time;
            state = PlayState.Playing;
            played?.Invoke(this);
            Schedule();
        }

        public void Pause()
        {
            if (state != PlayState.Playing) return;
            m_timeBase = time;
            state = PlayState.Paused;
            m_generation++;
            paused?.Invoke(this);
        }

        public void Stop()
        {
            bool wasPlaying = state == PlayState.Playing;
            state = PlayState.Paused;
            m_timeBase = 0;
            m_next = 0;
            m_generation++;
            if (wasPlaying) stopped?.Invoke(this);
        }

        private void Schedule()
        {
            int generation = ++m_generation;
            double due = m_next < m_signals.Count ? Math.Min(m_signals[m_next].time, duration) : duration;
            EngineHost.WhenReady(() => generation != m_generation || time >= due - 1e-5, () =>
            {
                if (generation != m_generation || this == null) return;
                while (m_next < m_signals.Count && m_signals[m_next].time <= time + 1e-5 && generation == m_generation)
                {
                    m_next++;
                    try { m_signals[m_next - 1].action(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                if (generation != m_generation) return;
                if (time >= duration - 1e-5) Stop();
                else Schedule();
            });
        }
    }
}
