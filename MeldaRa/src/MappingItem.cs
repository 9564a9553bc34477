/*
 * Holds one input mapping record: a source and destination control kind, an action string, untyped
 * source and target objects, pressed and extended-key flags, a key code type and a pair of
 * deadzone bounds. Every property reads or writes its backing field inside a lock on one static
 * object. That lock is shared by all MappingItem instances, so property accesses from different
 * threads wait on each other even when they touch different items. Each lock covers a single get
 * or set only, so reading several properties in a row does not give one atomic snapshot.
 */
using System;

namespace MeldaRa
{
    public class MappingItem
    {
        /// <summary>
        /// Static, so this lock is shared by every instance rather than being one per item.
        /// </summary>
        private readonly static object lockObj = new object();

        /// <summary>
        /// Explicit values fix the integer each member converts to, so reordering the members does
        /// not change those numbers.
        /// </summary>
        public enum CodeTypes
        {
            Vk_NoRepeat = 0,
            Vk_Repeat = 1,
            Scan = 2
        }

        /// <summary>
        /// Used by both SrcType and DestType, so the same set of kinds describes either side of a
        /// mapping.
        /// </summary>
        public enum Types
        {
            JoystickBtn = 0,
            JoystickAxis = 1,
            JoystickPedal = 2,
            XboxButton  = 3,
            XboxBumper = 4,
            XboxDpad = 5,
            XboxStickBtn = 6,
            XboxTrigger = 7,
            XboxStick = 8,
            SensitivitySwitch = 9

        }
        public Types DestType
        {
            get
            {
                lock (lockObj)
                {
                    return this.m_DestType;
                }
            }
            set
            {
                lock (lockObj)
                {
                    this.m_DestType = value;
                }
            }
        }
        private Types m_DestType;

        public Types SrcType
        {
            get
            {
                lock (lockObj)
                {
                    return this.m_SrcType;
                }
            }
            set
            {
                lock (lockObj)
                {
                    this.m_SrcType = value;
                }
            }
        }
        private Types m_SrcType;


        public string Action
        {
            get
            {
                lock (lockObj)
                {
                    return this.m_Action;
                }
            }
            set
            {
                lock (lockObj)
                {
                    this.m_Action = value;
                }
            }
        }
        private string m_Action;

        /// <summary>
        /// Typed as object, so callers must cast to whatever type they stored. The property does
        /// not check the stored type.
        /// </summary>
        public object Target
        {
            get
            {
                lock (lockObj)
                {
                    return this.m_Target;
                }
            }
            set
            {
                lock (lockObj)
                {
                    this.m_Target = value;
                }
            }
        }
        private object m_Target;
        public object Source
        {
            get
            {
                lock (lockObj)
                {
                    return this.m_Source;
                }
            }
            set
            {
                lock (lockObj)
                {
                    this.m_Source = value;
                }
            }
        }
        private object m_Source;

        public bool Pressed
        {
            get
            {
                lock (lockObj)
                {
                    return this.m_Pressed;
                }
            }
            set
            {
                lock (lockObj)
                {
                    this.m_Pressed = value;
                }
            }
        }
        private bool m_Pressed;

        public bool ExtKey
        {
            get
            {
                lock (lockObj)
                {
                    return this.m_ExtKey;
                }
            }
            set
            {
                lock (lockObj)
                {
                    this.m_ExtKey = value;
                }
            }
        }
        private bool m_ExtKey;

        public CodeTypes CodeType
        {
            get
            {
                lock (lockObj)
                {
                    return this.m_CodeType;
                }
            }
            set
            {
                lock (lockObj)
                {
                    this.m_CodeType = value;
                }
            }
        }
        private CodeTypes m_CodeType;

        public int DeadzoneFrom
        {
            get
            {
                lock (lockObj)
                {
                    return this.m_DeadzoneFrom;
                }
            }
            set
            {
                lock (lockObj)
                {
                    this.m_DeadzoneFrom = value;
                }
            }
        }
        /// <summary>
        /// Both deadzone bounds start at the same value, so a new item has DeadzoneFrom equal to
        /// DeadzoneTo until either is set. The setters accept any int.
        /// </summary>
        private int m_DeadzoneFrom = 37767;

        public int DeadzoneTo
        {
            get
            {
                lock (lockObj)
                {
                    return this.m_DeadzoneTo;
                }
            }
            set
            {
                lock (lockObj)
                {
                    this.m_DeadzoneTo = value;
                }
            }
        }
        private int m_DeadzoneTo = 37767;
    }
}
