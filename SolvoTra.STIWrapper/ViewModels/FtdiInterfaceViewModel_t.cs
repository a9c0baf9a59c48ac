/*
 * Wraps one FtdiInterface for display and rejects null at construction.
 */
using System;
using SolvoTra.SerialInterface.Classes;

namespace SolvoTra.STIWrapper.ViewModels
{
    /// <summary>
    /// View Model Layer over FTDIInterfaceModel class for FTDI SDK.
    /// </summary>
    public class FtdiInterfaceViewModel_t : ViewModelBase_t
    {
        public readonly FtdiInterface FtdiInterfaceModel;

        public string Description
        {
            get
            {
                // A description D and type T give the text "D [T]".
                return FtdiInterfaceModel.Description + " [" + FtdiInterfaceModel.Type + "]";
            }
        }

        public FtdiInterfaceViewModel_t(FtdiInterface ftdiInterfaceModel)
        {
            FtdiInterfaceModel = ftdiInterfaceModel ?? throw new ArgumentNullException("ftdiInterfaceModel");
        }
    }
}
