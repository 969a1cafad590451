/*
 * Holds the state of one file conversion for data binding: source and destination paths, formats,
 * a status text and a progress value, with change notification raised only for Status and
 * Progress.
 */
using System;
using System.ComponentModel;

public class ConversionResult : INotifyPropertyChanged
{
    private string _status;
    private int _progress;
    private string _statusColor = "Blue";
    
    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(string name) => 
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    public string Status
    {
        get => _status;
        set { _status = value; OnPropertyChanged("Status"); }
    }

    public int Progress
    {
        get => _progress;
        set { _progress = value; OnPropertyChanged("Progress"); }
    }

    /// <summary>
    /// These plain auto-properties raise no PropertyChanged, so a bound view will not refresh if
    /// they change after binding.
    /// </summary>
    public string FileName { get; set; }
    public string FilePath { get; set; }
    public string SourcePath { get; set; }
    public string DestinationPath { get; set; }
    public string SourceFormat { get; set; }
    public string TargetFormat { get; set; }
}
