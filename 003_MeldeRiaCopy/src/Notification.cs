/*
 * Holds one notification record for data binding: every property setter stores its value and
 * raises PropertyChanged with that property's name, so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace MeldeRiaCopy
{
public class Notification : INotifyPropertyChanged {
	private string _date = null;
	private int _id = 0;
	private string _action = null;
	private string _filename = null;
	private string _shortname = null;
	private string _image = null;
	private string _error = null;
	

	public string Action {
		get { return _action; }
		set { _action = value; NotifyPropertyChanged("Action"); }
	}
	
	public string Error {
		get { return _error; }
		set { _error = value; NotifyPropertyChanged("Error"); }
	}
	
	public string Date {
		get { return _date; }
		set { _date = value; NotifyPropertyChanged("Date"); }
	}
	
	public int Id {
		get { return _id; }
		set { _id = value; NotifyPropertyChanged("Id"); }
	}
	
	public string Filename {
		get { return _filename; }
		set { _filename = value; _shortname = Path.GetFileName(_filename); NotifyPropertyChanged("Filename"); NotifyPropertyChanged("Shortname"); }
	}
	
	public string Shortname {
		get { return _shortname; }
		set { _shortname = value; NotifyPropertyChanged("Shortname"); }
	}
	
	public string Image {
		get { return _image; }
		set { _image = value; NotifyPropertyChanged("Image");  }
	}

	
	public event PropertyChangedEventHandler PropertyChanged;

	private void NotifyPropertyChanged(string propertyName)
	{
		// With no subscribers the event is null, so raising it is skipped.
		if (this.PropertyChanged != null)
			this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
	}
}
}
