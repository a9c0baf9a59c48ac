/*
 * Holds a raw process data buffer bounded by a length limit and exposes it as display text.
 * Initialize sets the limit and allocates a zeroed buffer of that size. The setter rejects longer
 * buffers, and Reset drops the buffer and restores the 32-byte limit.
 */
using System;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.Resources;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    [Serializable]
    public sealed class RawProcessDataModel_t : ElementBase_t
    {
        public const int MaximumRawLength = 32;

        private byte[] _rawProcessData = null;
        private int _length = MaximumRawLength;

        /// <summary>
        /// This is a plain bound with no check or notice, so changing it does not revalidate a
        /// buffer already stored.
        /// </summary>
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }
        public byte[] RawProcessData
        {
            get { return _rawProcessData; }
            set
            {
                // Null is accepted; with Length 32, a 33-byte array throws, keeping the old buffer
                // and raising no notice.
                if(value != null && value.Length > Length) throw new ArgumentOutOfRangeException("RawProcessData", string.Format(TextResources.rawProcessDataOutOfRangeString, Length.ToString()));
                _rawProcessData = value;
                OnPropertyChanged("RawProcessData");
                OnPropertyChanged("RawProcessDataString");
            }
        }        

        public string RawProcessDataString
        {
            get
            {
                if(_rawProcessData == null)
                {
                    return TextResources.unknownProcessDataInString;
                }
                return Utility.ByteArrayToString(_rawProcessData);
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
        /// <summary>
        /// Length is set first so that the new array, exactly length bytes long, passes the bound
        /// check even when it exceeds the old limit.
        /// </summary>
        public void Initialize(ushort length)
        {
            Length = length;
            RawProcessData = new byte[length];
        }

        /// <summary>
        /// Nulling the buffer before restoring the bound cannot throw, because null skips the
        /// length check.
        /// </summary>
        public override void Reset()
        {
            RawProcessData = null;
            Length = MaximumRawLength;
        }

        public void ResetToDefault()
        {

        }

        
        public override void UpdateValue()
        {
            foreach (var item in Childs)
            {
                item.UpdateValue();
            }
        }
    }
}
