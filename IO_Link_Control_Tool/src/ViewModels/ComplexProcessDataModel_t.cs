/*
 * Wraps a raw process data element as a child, tracks a three-state validity flag, and exposes
 * validity and length text that views bind to. The raw model is created once and added to Childs
 * in the constructor. It then receives the sizing, data and reset calls passed down from here, and
 * UpdateValue reaches it through the Childs loop. The text properties are recomputed on every get
 * and refreshed through change notices raised by the setters and reset methods.
 */
using System;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Resources;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    [Serializable]
    public sealed class ComplexProcessDataModel_t : ElementBase_t
    {
        private bool? _validity = null;
        private readonly RawProcessDataModel_t _rawProcessDataModel = new RawProcessDataModel_t();

        public RawProcessDataModel_t RawProcessDataModel
        {
            get { return _rawProcessDataModel; }
        }        
        public bool? Validity
        {
            get { return _validity; }
            set
            {
               // Notices are raised only on a real change, so setting the same value again,
               // including null over null, raises nothing.
               if(_validity != value)
                {
                    _validity = value;
                    OnPropertyChanged("Validity");
                    OnPropertyChanged("ProcessDataValidity");
                }
            }
        }

        /// <summary>
        /// This value is worked out from Validity, and its change notice is raised when Validity
        /// is set.
        /// </summary>
        public string ProcessDataValidity
        {
            get
            {
                if(!Validity.HasValue) return string.Empty;
                else if(Validity.Value) 
                {
                    return TextResources.processDataValidString;
                }
                else
                {
                    return TextResources.processDataInvalidString;
                }
            }
        }

        public string ProcessDataLength
        {
            get
            {
                // Shows "?" while no buffer exists; a 4-byte buffer puts "4" into the format
                // string instead.
                string processDataLength = "?";
                if (_rawProcessDataModel.RawProcessData != null)
                {
                    processDataLength = _rawProcessDataModel.RawProcessData.Length.ToString();
                }
                return string.Format(TextResources.processDataLengthFormatString, processDataLength);
            }
        }

        public override bool IsReadable
        {
            get
            {
                return false;
            }
        }

        public override bool IsWriteable
        {
            get
            {
                return true;
            }
        }

        public override string Name
        {
            get 
            {
                return TextResources.complexProcessDataUINameString; 
            }
        }

        public void SetRawProcessData(byte[] data)
        {
            _rawProcessDataModel.RawProcessData = data;
        }

        /// <summary>
        /// Resizes the raw model to a zeroed buffer of the given length, which also sets the bound
        /// that later SetRawProcessData calls must stay within.
        /// </summary>
        public void SetProcessDataLength(ushort length)
        {
            _rawProcessDataModel.Initialize(length);
            OnPropertyChanged("ProcessDataLength");
        }

        /// <summary>
        /// Clears validity, then drops the raw buffer and restores its 32-byte bound, and raises
        /// the length notice so the text falls back to "?".
        /// </summary>
        public override void Reset()
        {
            Validity = null;
            _rawProcessDataModel.Reset();
            OnPropertyChanged("ProcessDataLength");
        }
        public void ResetToDefaults()
        {
            Validity = null;
            _rawProcessDataModel.ResetToDefault();
        }

        public ComplexProcessDataModel_t()
        {
            Childs.Add(_rawProcessDataModel);
        }

        public override void UpdateValue()
        {
            foreach( var item in Childs)
            {
                item.UpdateValue();
            }
        }
    }
}
