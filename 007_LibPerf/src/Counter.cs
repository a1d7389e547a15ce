/*
 * Stores the samples of one PerformanceCounter and keeps two sets of statistics: reference min,
 * max and mean over every sample since creation, and rolling min, max and mean over the last ten.
 * Each AddValue updates the reference figures incrementally, trims the window, recomputes the
 * rolling figures from scratch and then runs every attached alarm against the new state.
 */
using System.Collections;
using System.Diagnostics;

namespace LibPerf
{
    class Counter
    {
        public Counter(int id, PerformanceCounter counter)
        {
            m_counter = counter;
            m_value = new ArrayList();
            m_alarm = new ArrayList();

            nbMoyRef = 0;
            minRoll = 0;
            maxRoll = 0;
            minRef = 0;
            maxRef = 0;
            moyRoll = 0;
            moyRef = 0;

            m_id = id;
        }

        public float Get(LibPerf.ValType valueType)
        {
            switch (valueType)
            {
                case LibPerf.ValType.MaxRef:
                    return maxRef;
                case LibPerf.ValType.MinRef:
                    return minRef;
                case LibPerf.ValType.MoyRef:
                    // Goes through the property so the mean is computed from the running sum and
                    // count rather than returning the stored sum.
                    return MoyRef;

                case LibPerf.ValType.MinRoll:
                    return minRoll;
                case LibPerf.ValType.MaxRoll:
                    return maxRoll;
                case LibPerf.ValType.MoyRoll:
                    return moyRoll;

                // Curr is the newest sample in the window, or -1 before the first AddValue.
                case LibPerf.ValType.Curr:
                    if (m_value.Count > 0)
                        return (float)m_value[m_value.Count - 1];
                    return -1;
            }
            return -1;
        }

        public void AddAlarm(int id, string name, LibPerf.ValType valueType, LibPerf.OpType opType, float threshold)
        {
            Alarm alarm = new Alarm(id, name, valueType, opType, threshold);
            // Every alarm on every counter reports through the one static LibPerf.ThrowAlarm
            // handler.
            alarm.m_alarm += new Alarm.ThrowAlarmDelegate(LibPerf.ThrowAlarm);
            m_alarm.Add(alarm);
        }

        public bool RemoveAlarm(int id)
        {
            // Removes only the first alarm that matches the id; ids come from the scheduler's
            // increasing alarm counter.
            for (int i = 0; i < m_alarm.Count; i++)
            {
                Alarm alarm = (Alarm)m_alarm[i];
                if (alarm != null && alarm.Id == id)
                {
                    m_alarm.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        public void AddValue(float val)
        {
            m_value.Add(val);
            moyRef += val;
            nbMoyRef++;

            // The first sample seeds the reference min and max, so the zeros set by the
            // constructor never count as data. For samples 3, 7 and 5 they end at 3 and 7, and
            // MoyRef gives 15 / 3 = 5.
            if (m_value.Count == 1)
            {
                minRef = val;
                maxRef = val;
            }
            else
            {
                if (minRef > val)
                    minRef = val;
                if (maxRef < val)
                    maxRef = val;
            }

            // The trim runs after the add, so the window holds the last ROLL_SIZE values.
            if (m_value.Count > ROLL_SIZE)
                m_value.RemoveAt(0);

            // Rolling figures are rebuilt after the trim and before the alarm checks, so alarms
            // see statistics that already include this sample.
            Calculate();
            CheckAlarm();
        }

        private void Calculate()
        {
            // Called only from AddValue after an add, so index 0 exists. With a window of 4 and 6,
            // the sum becomes 10 and then the mean 5.
            minRoll = maxRoll = moyRoll = (float)m_value[0];
            for(int i =1;i<m_value.Count;i++)
            {
                if (minRoll > (float)m_value[i])
                    minRoll = (float)m_value[i];
                if (maxRoll < (float)m_value[i])
                    maxRoll = (float)m_value[i];
                moyRoll += (float)m_value[i];
            }

            if (m_value.Count != 0)
                moyRoll /= m_value.Count;
        }

        private void CheckAlarm()
        {
            foreach (Alarm alarm in m_alarm)
            {
                alarm.CheckAlarm(this);
            }
        }

        public PerformanceCounter PerfCounter
        {
            get { return m_counter; }
        }

        public ArrayList Value
        {
            get { return m_value; }
        }

        public float MinRoll
        {
            get { return minRoll; }
        }

        public float MaxRoll
        {
            get { return maxRoll; }
        }

        public float MinRef
        {
            get { return minRef; }
        }

        public float MaxRef
        {
            get { return maxRef; }
        }

        public float MoyRoll
        {
            get { return moyRoll; }
        }

        public float MoyRef
        {
            get 
            {
                // Returns 0 before any sample has been added rather than dividing by zero.
                if(nbMoyRef != 0)
                    return moyRef / nbMoyRef;
                return 0; 
            }
        }

        public int Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// Rolling window length: once an eleventh sample arrives, the oldest one is dropped.
        /// </summary>
        private const int ROLL_SIZE = 10;
        private PerformanceCounter m_counter;
        private ArrayList m_value;

        private float minRoll;
        private float maxRoll;
        private float minRef;
        private float maxRef;
        private float moyRoll;
        private float moyRef;
        private int nbMoyRef;

        private ArrayList m_alarm;

        int m_id;
    }
}
