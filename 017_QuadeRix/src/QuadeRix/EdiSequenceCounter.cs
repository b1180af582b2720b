/*
 * Keeps two persistent X12 control-number counters in the port's settings store: one for ISA and
 * one for GS, the latter held in hostName and retryCount. Initialize must run first, because it
 * sets the encoded keys and maps each key back to the raw value that is stored. Each Get call
 * loads the settings, increments the counter, wraps it into 1..999999999, stores it and saves. The
 * general port getters are not supported and throw.
 */
using System;
using MelmeTro;

namespace QuadeRix
{
    internal sealed class EdiSequenceCounter : ConnectionSettingsBase
    {
        private const int MinNumber = 1;
        /// <summary>
        /// This upper bound keeps the counters at nine digits at most.
        /// </summary>
        private const int MaxNumber = 999999999;

        /// <summary>
        /// These are the default "0" values, added for any counter key missing at load or save.
        /// </summary>
        private TypedTable<string, string> initialValues;
        private RSBException notSupported;
        private string _ISAKey;
        private int _isa;

        public EdiSequenceCounter(string dataDirectory, string portId)
            : base(dataDirectory, portId)
        {
            settingOverrides = new TypedTable<string, string>();
            initialValues = new TypedTable<string, string>();
            // One exception instance is created here and reused by every unsupported getter.
            notSupported = new RSBException("EDISequenceInfo", "Should not happen.");
            _ISAKey = null;
            hostName = null;
            // Both counters start at 1. The keys stay null until Initialize runs, and MapKey
            // returns a null key unchanged.
            _isa = 1;
            retryCount = 1;
        }

        /// <summary>
        /// Initialize this object (called when receiving messages), force to use the specified TSIA and TSGS.
        /// </summary>
        /// <param name="TSISA"></param>
        /// <param name="TSGS"></param>
        public void Initialize(string TSISA, string TSGS)
        {
            // The encoded form is the settings key, and settingOverrides maps it back to the raw
            // TSISA text.
            this._ISAKey = TransferEventsBase.EncodeValue(FileUtils.DefaultIfEmpty(TSISA, ""));
            this.hostName = TransferEventsBase.EncodeValue(FileUtils.DefaultIfEmpty(TSGS, ""));

            if (!FileUtils.IsNullOrEmpty(TSISA))
            {
                // Save the TSISA and initialize the count to 0
                this.settingOverrides.Put(_ISAKey, TSISA);
                // "0" is only a default: AddMissing fills it in when the store has no value, so
                // the first issued number is 1.
                this.initialValues.Put(_ISAKey, "0");
            }

            if (!FileUtils.IsNullOrEmpty(TSGS))
            {
                // Save the TSGS and initialize the count to 0
                this.settingOverrides.Put(hostName, TSGS);
                this.initialValues.Put(hostName, "0");
            }
        }

        /// <summary>
        /// Gets the next ISA control number.
        /// </summary>
        /// <returns></returns>
        public int GetSentFolder()
        {
            // The lock makes the load, increment and save run one at a time within this instance.
            lock (this)
            {
                ((PortBase2)this).Load();

                // Example: stored 999999999 becomes 1000000000, which is above MaxNumber and so
                // gives 1. Incrementing int.MaxValue wraps to a negative number, which also gives
                // 1.
                _isa = GetValid(_isa + 1);
                this.SetValue(_ISAKey, "" + _isa);
                ((PortBase2)this).Save();

                return _isa;
            }
        }

        /// <summary>
        /// Gets the next GS control number.
        /// </summary>
        /// <returns></returns>
        public int GetReceiveFolder()
        {
            lock (this)
            {
                ((PortBase2)this).Load();

                // The GS counter follows the same load, increment, wrap and save cycle as the ISA
                // counter.
                retryCount = GetValid(retryCount + 1);
                this.SetValue(hostName, "" + retryCount);
                ((PortBase2)this).Save();

                return retryCount;
            }
        }

        public override int GetAutomationMode()
        {
            throw notSupported;
        }

        public override int GetSecondaryPort()
        {
            throw notSupported;
        }

        public override int GetPrimaryPort()
        {
            throw notSupported;
        }

        public override int GetAckMode()
        {
            throw notSupported;
        }

        public override int GetFileMode()
        {
            throw notSupported;
        }

        //The key is encoded
        protected override string MapKey(string key)
        {
            // Null or empty keys pass through without mapping.
            if (FileUtils.IsNullOrEmpty(key))
            {
                return key;
            }
            else if (settingOverrides.ContainsKey(key))
            {
                // The raw value saved by Initialize is returned in place of the encoded key.
                return settingOverrides.Get(key);
            }
            else
            {
                return base.MapKey(key);
            }
        }

        protected override void OnLoaded()
        {
            // Missing counter keys get "0" before they are parsed, so a new store starts both
            // counters at 0.
            AddMissing(initialValues);

            //Do NOT fail
            try
            {
                // Values that cannot be parsed become 0. Any other exception is swallowed, so the
                // counters keep their earlier values.
                this._isa = FileUtils.ParseIntOrDefault(GetValue(_ISAKey), 0);
                this.retryCount = FileUtils.ParseIntOrDefault(GetValue(hostName), 0);
            }
            catch (Exception)
            {
            }

            base.OnLoaded();
        }

        protected override void PrepareSave()
        {
            // The "0" defaults are written as well, so both counter keys exist in the saved
            // settings.
            AddMissing(initialValues);
            base.PrepareSave();
        }

        /// <summary>
        /// Gets a valid value of input, which is between 1 and 999999999.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static int GetValid(int value)
        {
            int R = value;
            if (value < MinNumber || value > MaxNumber)
            {
                // Any value outside 1..999999999 restarts the counter at 1.
                R = 1;
            }
            return R;
        }
    }
}
