/*
 * Stores a slider's min, max, snap threshold and tick positions for a field; every value is kept
 * as passed, so nothing stops min exceeding max or ticks falling outside the range.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SliderTicked : PropertyAttribute
    {
        private float _min;
        private float _max;
        private float _snapThreshold;
        private float[] _ticks;

        public float Min => _min;
        public float Max => _max;
        public float SnapThreshold => _snapThreshold;
        public float[] Ticks => _ticks;

        public SliderTicked(float min, float max, float snapThreshold, params float[] ticks)
        {
            _min = min;
            _max = max;
            _snapThreshold = snapThreshold;
            // Empty when no values follow the first three arguments, as in SliderTicked(0, 10,
            // 0.5f).
            _ticks = ticks;
        }
    }
}
