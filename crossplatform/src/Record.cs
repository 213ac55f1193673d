/// <summary>
/// Every property reads and writes its own backing field with no checks, so null strings and any
/// flag combination are kept as given.
/// </summary>
internal class Record {
	string _label;

	public string Label {
		get => _label;
		set => _label = value;
	}

	bool _isEnabled;

	public bool IsEnabled {
		get => _isEnabled;
		set => _isEnabled = value;
	}

	string _title;
	
	public string Title {
		get => _title;
		set => _title = value;
	}

	bool _isVisible;

	public bool IsVisible {
		get => _isVisible;
		set => _isVisible = value;
	}

	bool _isLocked;
	
	public bool IsLocked {
		get => _isLocked;
		set => _isLocked = value;
	}

	/// <summary>
	/// Joins eight values with single spaces in declaration order, without ThirdNote; booleans
	/// print as True or False and null values print as empty text.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public override string ToString() =>
	string.Format("{0} {1} {2} {3} {4} {5} {6} {7}", Label, IsEnabled, Title, IsVisible, IsLocked, Priority, FirstNote, SecondNote);

	/// <summary>
	/// Nullable, so a record may have no priority; ToString then leaves that field blank.
	/// </summary>
	MenuCommand? _priority;

	public MenuCommand? Priority {
		get => _priority;
		set => _priority = value;
	}

	string _firstNote;
	
	public string FirstNote {
		get => _firstNote;
		set => _firstNote = value;
	}

	string _secondNote;
	
	public string SecondNote {
		get => _secondNote;
		set => _secondNote = value;
	}

	/// <summary>
	/// Left out of ToString's text.
	/// </summary>
	string _thirdNote;
	
	public string ThirdNote {
		get => _thirdNote;
		set => _thirdNote = value;
	}
}
