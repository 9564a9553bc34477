/*
 * Holds one device's controller settings: a vibration flag, a converter string and two motor
 * gains, a list of GridItem mapping rows, the sensitivity-switch type, behaviour and targets,
 * twelve byte sensitivities across sticks and triggers in sets 1 and 2, two trigger inversion
 * flags and a deadzone table. Each property wraps its backing field in a lock on one static
 * object, so single reads and writes are serialised across all instances. The parameterless
 * constructor fills defaults, including one deadzone entry per directInputAxesLimits name. The
 * copy constructor rebuilds the collections so the copy can be edited without touching the source,
 * and GridItem holds five strings per row, turning null comment and overlay values into empty
 * strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MeldaRa
{
    public class DeviceConfigData
    {
        /// <summary>
        /// These field initializers match the defaults that the parameterless constructor sets
        /// again through the properties.
        /// </summary>
        private bool m_vibrationEnabled = false; //バイブレーションの有無
        private SEL_SENS m_selectedSensitivity = SEL_SENS.One; //感度の対象（１or２）
        /// <summary>
        /// Sensitivities are bytes, so they range from 0 to 255 with no further range check in the
        /// setters; 100 is the default.
        /// </summary>
        private byte m_left_X1_Sensitivity = 100;        // 左スティックX1の感度
        private byte m_left_Y1_Sensitivity = 100;        // 左スティックY1の感度
        private byte m_left_X2_Sensitivity = 100;        // 左スティックX2の感度
        private byte m_left_Y2_Sensitivity = 100;        // 左スティックY2の感度
        private byte m_right_X1_Sensitivity = 100;        // 右スティックX1の感度
        private byte m_right_Y1_Sensitivity = 100;        // 右スティックY1の感度
        private byte m_right_X2_Sensitivity = 100;        // 右スティックX2の感度
        private byte m_right_Y2_Sensitivity = 100;        // 右スティックY2の感度
        private byte m_left_T1_Sensitivity = 100;        // 左トリガーT1の感度
        private byte m_left_T2_Sensitivity = 100;        // 左トリガーT2の感度
        private byte m_right_T1_Sensitivity = 100;        // 右トリガーT1の感度
        private byte m_right_T2_Sensitivity = 100;        // 右トリガーT2の感度
        /// <summary>
        /// Stays null until a constructor assigns it; both constructors do.
        /// </summary>
        private Dictionary<string, int> m_deadzones; // デッドゾーンの設定
        private string m_vibrationConverterData;     // バイブレーションのコンバーターデータ
        /// <summary>
        /// The field initializer leaves 0; both constructors assign it, and the default one sets
        /// 100.
        /// </summary>
        private decimal m_leftMotorGain;             // 左モーターの調整値
        private decimal m_rightMotorGain;            // 右モーターの調整値

        /// <summary>
        /// Assigns every setting through its property, taking the static lock once per assignment;
        /// the trigger inversion flags are not assigned here and keep their false initializers.
        /// </summary>
        public DeviceConfigData()
        {
            VibrationEnabled = false;             // バイブレーションの有無
            VibrationConverterData = "";          // バイブレーションのコンバーターデータ
            LeftMotorGain = 100M;                 // 左モーターの調整値
            RightMotorGain = 100M;                // 右モーターの調整値
            // A new empty list per instance, so instances never share GridItems unless a caller
            // assigns the same list to two of them.
            GridItems = new List<GridItem>();         // GridDataのコレクション
            SensitivitySwitchType = SENS_SW_TYPE.Skip;  // 感度切替ボタンの種類
            SensitivitySwitchBehavior = SENS_SW_BEHABIOR.Toggle;  // 感度切替ボタンの挙動
            SensitivitySwitchStick = SENS_SW_MODE.Both; // 感度切替の対象（左or右スティック, 左右両方）
            SensitivitySwitchTrigger = SENS_SW_MODE.Both; // 感度切替の対象（左or右トリガー, 左右両方）
            SelectedSensitivity = SEL_SENS.One;  // 感度の対象（１or２）
            Left_X1_Sensitivity = 100;        // 左スティックX1の感度
            Left_Y1_Sensitivity = 100;        // 左スティックY1の感度
            Left_X2_Sensitivity = 100;        // 左スティックX2の感度
            Left_Y2_Sensitivity = 100;        // 左スティックY2の感度
            Right_X1_Sensitivity = 100;        // 右スティックX1の感度
            Right_Y1_Sensitivity = 100;        // 右スティックY1の感度
            Right_X2_Sensitivity = 100;        // 右スティックX2の感度
            Right_Y2_Sensitivity = 100;        // 右スティックY2の感度
            Left_T1_Sensitivity = 100;        // 左トリガーT1の感度
            Left_T2_Sensitivity = 100;        // 左トリガーT2の感度
            Right_T1_Sensitivity = 100;        // 右トリガーT1の感度
            Right_T2_Sensitivity = 100;        // 右トリガーT2の感度
            Deadzones = new Dictionary<string, int>();          // デッドゾーンの設定
            // Seeds one deadzone entry per name in directInputAxesLimits, 52 entries in all, each
            // at 32767.
            foreach (string data in directInputAxesLimits)
            {
                // Dictionary.Add throws ArgumentException on a duplicate key, so the names in
                // directInputAxesLimits must stay unique.
                Deadzones.Add(data, 32767);    // デフォルトのデッドゾーンの設定
            }
        }
        /// <summary>
        /// Copies data into a new instance that shares no mutable collection with it: GridItems and
        /// Deadzones are rebuilt and the other values are copied. A null data, or null GridItems or
        /// Deadzones on it, throws.
        /// </summary>
        public DeviceConfigData(DeviceConfigData data)
        {
            // 各プロパティを引数のdataで初期化した値にする
            VibrationEnabled = data.VibrationEnabled;            // バイブレーションの有無
            VibrationConverterData = data.VibrationConverterData;     // バイブレーションのコンバーターデータ
            LeftMotorGain = data.LeftMotorGain;                // 左モーターの調整値
            RightMotorGain = data.RightMotorGain;               // 右モーターの調整値
            GridItems = new List<GridItem>();
            foreach (var item in data.GridItems)
            {
                // Each GridItem is recreated from its five strings, so a null Comment, OverlayLine
                // or OverlayRect in the source becomes "" in the copy.
                GridItem newItem = new GridItem(item.XboxGamepad, item.Joystick, item.Comment, item.OverlayLine, item.OverlayRect);
                GridItems.Add(newItem);
            }
            SensitivitySwitchType = data.SensitivitySwitchType;       // 感度切替ボタンの種類
            SensitivitySwitchBehavior = data.SensitivitySwitchBehavior; // 感度切替ボタンの挙動
            SensitivitySwitchStick = data.SensitivitySwitchStick;     // 感度切替の対象（左or右スティック, 左右両方）
            SensitivitySwitchTrigger = data.SensitivitySwitchTrigger;    // 感度切替の対象（左or右トリガー, 左右両方）
            SelectedSensitivity = data.SelectedSensitivity;       // 感度の対象（１or２）
            Left_X1_Sensitivity = data.Left_X1_Sensitivity;       // 左スティックX1の感度
            Left_Y1_Sensitivity = data.Left_Y1_Sensitivity;       // 左スティックY1の感度
            Left_X2_Sensitivity = data.Left_X2_Sensitivity;       // 左スティックX2の感度
            Left_Y2_Sensitivity = data.Left_Y2_Sensitivity;       // 左スティックY2の感度
            Right_X1_Sensitivity = data.Right_X1_Sensitivity;       // 右スティックX1の感度
            Right_Y1_Sensitivity = data.Right_Y1_Sensitivity;       // 右スティックY1の感度
            Right_X2_Sensitivity = data.Right_X2_Sensitivity;       // 右スティックX2の感度
            Right_Y2_Sensitivity = data.Right_Y2_Sensitivity;       // 右スティックY2の感度
            Left_T1_Sensitivity = data.Left_T1_Sensitivity;       // 左トリガーT1の感度
            Left_T2_Sensitivity = data.Left_T2_Sensitivity;       // 左トリガーT2の感度
            Right_T1_Sensitivity = data.Right_T1_Sensitivity;       // 右トリガーT1の感度
            Right_T2_Sensitivity = data.Right_T2_Sensitivity;       // 右トリガーT2の感度
            // Copies the entries as they stand, so keys missing from or added beyond
            // directInputAxesLimits carry over unchanged.
            Deadzones = new Dictionary<string, int>(data.Deadzones);     // デッドゾーンの設定
            IsLeftTriggerInverted = data.IsLeftTriggerInverted;
            IsRightTriggerInverted = data.IsRightTriggerInverted;
        }
        /// <summary>
        /// この設定画面の情報
        /// </summary>
        public readonly static string[] directInputAxesLimits =  //DirectInputAxes [CommonClasses.cs]から加工
        {
            "X_From", "X_To", "Y_From", "Y_To", "Z_From", "Z_To", // Avalon
            "ARx_From", "ARx_To", "ARy_From", "ARy_To", "ARz_From", "ARz_To", // Accel
            "AX_From", "AX_To", "AY_From", "AY_To", "AZ_From", "AZ_To", // Accel
            "FRx_From", "FRx_To", "FRy_From", "FRy_To", "FRz_From", "FRz_To", // Force
            "FX_From", "FX_To", "FY_From", "FY_To", "FZ_From", "FZ_To", // Force
            "Rx_From", "Rx_To", "Ry_From", "Ry_To", "Rz_From", "Rz_To", // Rotation
            "VRx_From", "VRx_To", "VRy_From", "VRy_To", "VRz_From", "VRz_To", // Angvelocity
            "VX_From", "VX_To", "VY_From", "VY_To", "VZ_From", "VZ_To", // Velocity
            "U_From", "U_To", "V_From", "V_To", // etc
        };

        /// <summary>
        /// Every name here has a _From/_To pair in directInputAxesLimits in the same order, 26 axes
        /// to 52 keys; readonly only stops the arrays being replaced, and their elements can still
        /// be written.
        /// </summary>
        public readonly static string[] directInputAxes = //DirectInputAxes [CommonClasses.cs]
        {
            "X", "Y", "Z",//Avalon
            "ARx", "ARy", "ARz",//Accel
            "AX", "AY", "AZ",//Accel
            "FRx", "FRy", "FRz",  //Force
            "FX", "FY", "FZ",  //Force
            "Rx", "Ry", "Rz",  //Rotation
            "VRx", "VRy", "VRz",  //Angvelocity
            "VX", "VY", "VZ",  //Velocity
            "U", "V", };



        /// <summary>
        /// Static, so one lock serialises property access across every DeviceConfigData instance.
        /// Each get or set holds it for a single field access only, so read-modify-write sequences
        /// by callers are not atomic.
        /// </summary>
        private static readonly object lockObj = new object();
        /// <summary>
        /// The default constructor picks Skip.
        /// </summary>
        public enum SENS_SW_TYPE
        {
            Skip,
            ExtraBtn,
            ReplaceBtn
        }

        /// <summary>
        /// The default constructor picks Toggle.
        /// </summary>
        public enum SENS_SW_BEHABIOR
        {
            Toggle,
            Hold
        }

        /// <summary>
        /// Shared by SensitivitySwitchStick and SensitivitySwitchTrigger, both defaulting to Both.
        /// </summary>
        public enum SENS_SW_MODE
        {
            Left,
            Right,
            Both
        }

        /// <summary>
        /// Defaults to One in both the field initializer and the constructor.
        /// </summary>
        public enum SEL_SENS
        {
            One,
            Two
        }

        /// <summary>
        /// Only the copy constructor assigns this; otherwise it stays false until set.
        /// </summary>
        public bool IsLeftTriggerInverted { get { lock (lockObj) return m_isLeftTriggerInverted; } set { lock (lockObj) m_isLeftTriggerInverted = value; } }

        private bool m_isLeftTriggerInverted = false;

        public bool IsRightTriggerInverted { get { lock (lockObj) return m_isRightTriggerInverted; } set { lock (lockObj) m_isRightTriggerInverted = value; } }
        private bool m_isRightTriggerInverted = false;

        /// <summary>
        /// The lock covers only the list reference: adding to or editing the returned list happens
        /// outside it, and setting null makes the copy constructor throw.
        /// </summary>
        public List<GridItem> GridItems { get { lock (lockObj) return m_gridItems; } set { lock (lockObj) m_gridItems = value; } }
        private List<GridItem> m_gridItems;

        public DeviceConfigData.SENS_SW_TYPE SensitivitySwitchType { get { lock (lockObj) return m_sensitivitySwitchType; } set { lock (lockObj) m_sensitivitySwitchType = value; } }
        private DeviceConfigData.SENS_SW_TYPE m_sensitivitySwitchType;

        public DeviceConfigData.SENS_SW_BEHABIOR SensitivitySwitchBehavior
        {
            get { lock (lockObj) return m_sensitivitySwitchBehavior; }
            set { lock (lockObj) m_sensitivitySwitchBehavior = value; }
        }
        private DeviceConfigData.SENS_SW_BEHABIOR m_sensitivitySwitchBehavior;

        public DeviceConfigData.SENS_SW_MODE SensitivitySwitchStick { get { lock (lockObj) return m_sensitivitySwitchStick; } set { lock (lockObj) m_sensitivitySwitchStick = value; } }
        private DeviceConfigData.SENS_SW_MODE m_sensitivitySwitchStick = DeviceConfigData.SENS_SW_MODE.Both;

        public DeviceConfigData.SENS_SW_MODE SensitivitySwitchTrigger { get { lock (lockObj) return m_sensitivitySwitchTrigger; } set { lock (lockObj) m_sensitivitySwitchTrigger = value; } }
        private DeviceConfigData.SENS_SW_MODE m_sensitivitySwitchTrigger = DeviceConfigData.SENS_SW_MODE.Both;

        /// <summary>
        /// The lock also keeps the 16-byte decimal from being read half-written, since decimal
        /// assignments are not atomic.
        /// </summary>
        public decimal LeftMotorGain
        {
            get { lock (lockObj) return m_leftMotorGain; }
            set { lock (lockObj) m_leftMotorGain = value; }
        }

        /// <summary>
        /// Same locked pattern as LeftMotorGain; the default constructor sets 100M and the field
        /// initializer leaves 0.
        /// </summary>
        public decimal RightMotorGain
        {
            get { lock (lockObj) return m_rightMotorGain; }
            set { lock (lockObj) m_rightMotorGain = value; }
        }

        /// <summary>
        /// The default constructor sets "" rather than leaving it null.
        /// </summary>
        public string VibrationConverterData
        {
            get { lock (lockObj) return m_vibrationConverterData; }
            set { lock (lockObj) m_vibrationConverterData = value; }
        }

        public bool VibrationEnabled
        {
            get { lock (lockObj) return m_vibrationEnabled; }
            set { lock (lockObj) m_vibrationEnabled = value; }
        }

        public DeviceConfigData.SEL_SENS SelectedSensitivity
        {
            get { lock (lockObj) return m_selectedSensitivity; }
            set { lock (lockObj) m_selectedSensitivity = value; }
        }

        /// <summary>
        /// The twelve sensitivity properties that follow share one pattern: a plain locked get and
        /// set of a byte field.
        /// </summary>
        public byte Left_X1_Sensitivity
        {
            get { lock (lockObj) return m_left_X1_Sensitivity; }
            set { lock (lockObj) m_left_X1_Sensitivity = value; }
        }

        public byte Left_Y1_Sensitivity
        {
            get { lock (lockObj) return m_left_Y1_Sensitivity; }
            set { lock (lockObj) m_left_Y1_Sensitivity = value; }
        }

        public byte Left_X2_Sensitivity
        {
            get { lock (lockObj) return m_left_X2_Sensitivity; }
            set { lock (lockObj) m_left_X2_Sensitivity = value; }
        }

        public byte Left_Y2_Sensitivity
        {
            get { lock (lockObj) return m_left_Y2_Sensitivity; }
            set { lock (lockObj) m_left_Y2_Sensitivity = value; }
        }

        public byte Right_X1_Sensitivity
        {
            get { lock (lockObj) return m_right_X1_Sensitivity; }
            set { lock (lockObj) m_right_X1_Sensitivity = value; }
        }

        public byte Right_Y1_Sensitivity
        {
            get { lock (lockObj) return m_right_Y1_Sensitivity; }
            set { lock (lockObj) m_right_Y1_Sensitivity = value; }
        }

        public byte Right_X2_Sensitivity
        {
            get { lock (lockObj) return m_right_X2_Sensitivity; }
            set { lock (lockObj) m_right_X2_Sensitivity = value; }
        }

        public byte Right_Y2_Sensitivity
        {
            get { lock (lockObj) return m_right_Y2_Sensitivity; }
            set { lock (lockObj) m_right_Y2_Sensitivity = value; }
        }

        public byte Left_T1_Sensitivity
        {
            get { lock (lockObj) return m_left_T1_Sensitivity; }
            set { lock (lockObj) m_left_T1_Sensitivity = value; }
        }

        public byte Left_T2_Sensitivity
        {
            get { lock (lockObj) return m_left_T2_Sensitivity; }
            set { lock (lockObj) m_left_T2_Sensitivity = value; }
        }

        public byte Right_T1_Sensitivity
        {
            get { lock (lockObj) return m_right_T1_Sensitivity; }
            set { lock (lockObj) m_right_T1_Sensitivity = value; }
        }

        public byte Right_T2_Sensitivity
        {
            get { lock (lockObj) return m_right_T2_Sensitivity; }
            set { lock (lockObj) m_right_T2_Sensitivity = value; }
        }

        /// <summary>
        /// Returns the live dictionary, so lookups and edits through it are not covered by the
        /// lock; its keys follow directInputAxesLimits as seeded by the default constructor.
        /// </summary>
        public Dictionary<string, int> Deadzones
        {
            get { lock (lockObj) return m_deadzones; }
            set { lock (lockObj) m_deadzones = value; }
        }

        // Touchpad設定データ

        public const int TOUCHPAD_POLLING_RATE_DEFAULT = 16;       // デフォルトの入力ポーリングレート

        /// <summary>
        /// const values are copied into calling code at compile time, so changing them requires
        /// those callers to be rebuilt.
        /// </summary>
        public const int TOUCHPAD_SENSITIVITY_X_DEFAULT = 60;      // デフォルトの入力感度X

        public const int TOUCHPAD_SENSITIVITY_Y_DEFAULT = 60;      // デフォルトの入力感度Y
    }

    /// <summary>
    /// Holds one mapping row as five strings; every property takes a static lock shared by all
    /// GridItem instances, separate from DeviceConfigData's lock.
    /// </summary>
    public class GridItem
    {
        public string XboxGamepad { get { lock (lockObj) return m_XboxGamepad; } set { lock (lockObj) m_XboxGamepad = value; } }
        private string m_XboxGamepad = "";
        public string Joystick { get { lock (lockObj) return m_Joystick; } set { lock (lockObj) m_Joystick = value; } }
        private string m_Joystick = "";
        public string Comment { get { lock (lockObj) return m_Comment; } set { lock (lockObj) m_Comment = value; } }
        private string m_Comment = "";
        public string OverlayLine { get { lock (lockObj) return m_OverlayLine; } set { lock (lockObj) m_OverlayLine = value; } }
        private string m_OverlayLine = "";
        public string OverlayRect { get { lock (lockObj) return m_OverlayRect; } set { lock (lockObj) m_OverlayRect = value; } }
        private string m_OverlayRect = "";
        private static readonly object lockObj = new object();
        /// <summary>
        /// Only Comment, OverlayLine and OverlayRect turn null into "". For example, GridItem("A",
        /// null, null, null, null) keeps Joystick null but sets Comment to "". The null checks read
        /// back through the getters right after setting.
        /// </summary>
        public GridItem(string xbox, string joy, string comment, string overlayLine, string overlayRect)
        {
            XboxGamepad = xbox;
            Joystick = joy;
            Comment = comment;
            if (Comment == null) { Comment = ""; }
            OverlayLine = overlayLine;
            if (OverlayLine == null) { OverlayLine = ""; }
            OverlayRect = overlayRect;
            if (OverlayRect == null) { OverlayRect = ""; }
        }
    }


}
