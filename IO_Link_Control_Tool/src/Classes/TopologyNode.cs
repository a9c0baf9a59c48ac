/*
 * Provides two topology-tree view models, one for a port's signal-quality entry and one for its
 * status entry. Each requires a WPort_t, reports that port's number, and raises a change
 * notification for NodeName only when the text actually differs.
 */
using System;

using SolvoTra.IO_Link_Control_Tool.Interfaces;
using SolvoTra.ControlTool.Shared.ViewModels;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
  public class WQualityTopologyNode_t : ViewModelBase_t, ITopologyNode
  {
    private string _nodeName = "Signal Quality:";

    public WQualityTopologyNode_t(WPort_t port)
    {
      // A null port throws here, so Port and PortNumber can be read without checking for null.
      Port = port ?? throw new ArgumentNullException("port");
    }

    public string NodeName
    {
      get => _nodeName;
      set
      {
        // Skipping equal values avoids raising a PropertyChanged event that would change nothing
        // in the bound view.
        if (_nodeName != value)
        {
          _nodeName = value;
          OnPropertyChanged("NodeName");
        }
      }
    }

    public byte PortNumber
    {
      get => Port.PortNumber;
    }

    public PortBase_t Port { get; }
  }

  public class WStatusTopologyNode_t : ViewModelBase_t, ITopologyNode
  {
    private string _nodeName = "Status:";

    public WStatusTopologyNode_t(WPort_t port)
    {
      // Same null guard as in the signal-quality node.
      Port = port ?? throw new ArgumentNullException("port");
    }

    public string NodeName
    {
      get => _nodeName;
      set
      {
        if (_nodeName != value)
        {
          _nodeName = value;
          OnPropertyChanged("NodeName");
        }
      }
    }

    public byte PortNumber
    {
      get => Port.PortNumber;
    }

    public PortBase_t Port { get; }
  }
}
