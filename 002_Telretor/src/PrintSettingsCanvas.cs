/*
 * Builds a two-pane print settings panel. The left pane lists printer makers, read from a bundled
 * JSON resource plus a localized "other" entry, and output services; the right pane shows either
 * the opened maker's models or one cell for the opened output. Awake loads names and printer data,
 * clears the panes, then builds the maker and output tables, which open the current maker's menu.
 * Cell clicks go through the handlers to OpenPrinterMakerMenu, OpenPrintOutputMenu or
 * SelectPrinterModel, which track the open left entry and the current maker, model and output.
 * Titles are mapped to cells by IndexOf, so each cell list must stay parallel to its title list.
 */
using System.Net.Sockets;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Linq;

public class PrintSettingsCanvas : MonoBehaviour
{
	const string SETTINGS_FILENAME = "settings";
	const int LOCALWEB_DEFAULT_PORT = 2014;

	const int MAX_RESPONSE = 65536;
	const int LOG_MAGICPORT = -1; //Tweak this if you others need to use this port.
	/// <summary>
	/// Listed in the same order as the OutputOption members.
	/// </summary>
	public static string[] OutputKeys = {"localweb", "makerbot", "dropbox", "googledrive", "autodesk123d"};
	public bool open;
	
	[SerializeField]
	private RealizerPane RealizerPane;

	[SerializeField]
	private RectTransform LeftPane;
	[SerializeField]
	private RectTransform RightPane;

	[SerializeField]
	private RectTransform RightPaneTopGroup;
	[SerializeField]
	private RectTransform RightPaneBottomGroup;

	[SerializeField]
	private RectTransform LeftPaneTopGroup;
	[SerializeField]
	private RectTransform LeftPaneBottomGroup;

	[SerializeField]
	private Text RightPaneTopTitle;
	[SerializeField]
	private Text RightPaneBottomTitle;

	[SerializeField]
	private PrintSettingsMenuCell MenuCellPrefab;
	[SerializeField]
	private PrintSettingsOptionCell OptionCellPrefab;
	[SerializeField]
	private PrintSettingsOutputCell OutputCellPrefab;

	[SerializeField]
	public Dictionary<string, Dictionary<string, object>[]> PrinterMakersData;
	[SerializeField]
	private List<string> PrinterMakersList; //List of makers of printers
	[SerializeField]
	private List<string> PrinterModelsList; //List of model of printers of one maker
	[SerializeField]
	private List<Vector3> PrinterSizesList; //List of model sizes of printers of one maker
	[SerializeField]
	private List<float> PrinterTimeFactorsList;

	public static string OtherPrinterOption;
	/// <summary>
	/// Ordinals double as indices into OutputNames and PrintOutputCellList, so the order must match
	/// the list built in LoadOutputServiceNames.
	/// </summary>
	public enum OutputOption
	{
		LocalWeb,
		Makerbot,
		Dropbox,
		GoogleDrive,
		Autodesk123D
	}
	/// <summary>
	/// Static, so it is built once and shared by every instance; later loads keep the first
	/// translations.
	/// </summary>
	public static List<string> OutputNames;

	private List<float> MinimumPrintBedSizes = new List<float>(){4, 0};
	private List<float> MaximumPrintBedSizes = new List<float>(){99, 0};

	private MusicPlayer MusicPlayer;

	// State
	private string OpenedPrinterMaker = string.Empty;
	/// <summary>
	/// Holds a localized output title; after either open call, at most one of OpenedPrinterMaker
	/// and OpenedPrintOutput is non-empty.
	/// </summary>
	private string OpenedPrintOutput = string.Empty;
	
	private int CurrentLocalWebPort = LOCALWEB_DEFAULT_PORT;
	private string CurrentPrinterMaker = string.Empty;
	private string CurrentPrinterModel = string.Empty;
	/// <summary>
	/// Starts at LocalWeb (0), so the first output cell is the one selected when the table is first
	/// built.
	/// </summary>
	private OutputOption CurrentPrintOutput;

	/// <summary>
	/// Each list is index-parallel to PrinterMakersList, OutputNames and PrinterModelsList
	/// respectively.
	/// </summary>
	private List<PrintSettingsMenuCell> PrinterMakerCellList;
	private List<PrintSettingsMenuCell> PrintOutputCellList;
	private List<PrintSettingsOptionCell> PrinterModelCellList;

	public void Open()
	{
		gameObject.SetActive(true);
		open = true;
        Tracking.LogOpenPrintSettings();
	}
	
	public void Close()
	{
		gameObject.SetActive(false);
		open = false;
        Tracking.LogClosePrintSettings();
	}
	
	public void Show( int outputMethod, string msg )
	{
		gameObject.SetActive(true);
		Open();
	}

	/// <summary>
	/// Order matters: LoadPrinters appends OtherPrinterOption, which LoadOutputServiceNames sets,
	/// and CreateOutputTable reads PrinterMakersList and indexes PrinterMakerCellList, both filled
	/// by CreatePrinterMakerTable.
	/// </summary>
	private void Awake()
	{
	    GameObject managers = GameObject.FindWithTag(Tags.MANAGERS);
	    MusicPlayer = managers.GetComponent<MusicPlayer>();

	    // For dev
        CurrentPrinterMaker = "MakerBot";
        CurrentPrinterModel = "Replicator 2";


        LoadOutputServiceNames();
		LoadPrinters();

		// Destroys any cells already under the pane groups before the tables are built.
		CleanAllPanes();
		CreatePrinterMakerTable();
		CreateOutputTable();
	}

	private void CreatePrinterMakerTable()
	{
		if (PrinterMakersList != null)
		{
			PrinterMakerCellList = new List<PrintSettingsMenuCell>();
			for (int i = 0; i < PrinterMakersList.Count; i++)
			{
				string printerMakerTitle = PrinterMakersList[i];
				PrintSettingsMenuCell printerMakerCell = Instantiate(MenuCellPrefab);
				printerMakerCell.transform.SetParent(LeftPaneTopGroup.transform, false);
				printerMakerCell.InitWithTitle(printerMakerTitle);
				printerMakerCell.OnPrintSettingsCellClickHandler += PrinterMakerCellButtonHandler;
				// The last cell hides its divider so the group ends without a trailing line.
				if (i == PrinterMakersList.Count - 1)
				{
					printerMakerCell.Divider.gameObject.SetActive(false);
				}
				PrinterMakerCellList.Add(printerMakerCell);
			}

			if (PrinterMakersList.Count > 0)
			{
				// OpenPrinterMakerMenu expects the name to be present in PrinterMakersList,
				// because it indexes PrinterMakerCellList with IndexOf.
				OpenPrinterMakerMenu(CurrentPrinterMaker);
			}
		}
	}

	private void CreateOutputTable()
	{
		if (OutputNames != null)
		{
			PrintOutputCellList = new List<PrintSettingsMenuCell>();
			for (int i = 0; i < OutputNames.Count; i++)
			{
				string outputTitle = OutputNames[i];

				PrintSettingsMenuCell printerOutputCell = Instantiate(MenuCellPrefab);
				printerOutputCell.transform.SetParent(LeftPaneBottomGroup.transform, false);
				printerOutputCell.InitWithTitle(outputTitle);
				printerOutputCell.OnPrintSettingsCellClickHandler += PrintOutputCellButtonHandler;

				// Selects the cell whose position equals the enum ordinal of the current output.
				if ((int) CurrentPrintOutput == i)
				{
					printerOutputCell.Select();
				}

				if (i == OutputNames.Count - 1)
				{
					printerOutputCell.Divider.gameObject.SetActive(false);
				}
				
				PrintOutputCellList.Add(printerOutputCell);
			}

			// Reopens the same maker: since OpenedPrinterMaker already equals it and no output is
			// open, nothing is closed, and the right pane and models table are rebuilt.
			if (OutputNames.Count > 0 && PrinterMakersList.Contains(CurrentPrinterMaker))
			{
				OpenPrinterMakerMenu(CurrentPrinterMaker);
			}
		}
	}

	/// <summary>
	/// Shows one cell for the current output. Formatting the enum passes its member name, for
	/// example Dropbox, as the {0} argument of each translated string; for LocalWeb the prefab's
	/// button text is kept.
	/// </summary>
	private void CreateOutputServiceTable()
	{
		PrintSettingsOutputCell OutputCell = Instantiate(OutputCellPrefab);
		OutputCell.transform.SetParent(RightPaneTopGroup.transform, false);
		OutputCell.InitWithTitle(OutputNames[(int)CurrentPrintOutput]);
		OutputCell.OnPrintSettingsCellClickHandler += PrintOutputConnectServicesButtonHandler;

		string connectButtonText =  string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_BUTTON"), 
		                                          CurrentPrintOutput);
		string disconnectButtonText =  string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_UPLOAD_DISCONNECT"),
		                                             CurrentPrintOutput);

		if (CurrentPrintOutput == OutputOption.LocalWeb) {

		}
		else {
			OutputCell.ButtonText.text = connectButtonText;
		}
	}

	private void CreatePrinterModelsTable()
	{
		if (PrinterModelsList != null)
		{
			PrinterModelCellList =  new List<PrintSettingsOptionCell>();
			for (int i = 0; i < PrinterModelsList.Count; i++)
			{
				string printerModelTitle = PrinterModelsList[i];
				PrintSettingsOptionCell printerModelCell = Instantiate(OptionCellPrefab);
				printerModelCell.transform.SetParent(RightPaneTopGroup.transform, false);
				// Positions set the cell style: with three models they get First, Middle, Last;
				// with one model, Single.
				PrintSettingsOptionCell.Order order = PrintSettingsOptionCell.Order.Middle;
				if (PrinterModelsList.Count == 1)
				{
					order = PrintSettingsOptionCell.Order.Single;
				}
				else if (i == 0)
				{
					order = PrintSettingsOptionCell.Order.First;
				}
				else if (i == PrinterModelsList.Count - 1)
				{
					order = PrintSettingsOptionCell.Order.Last;
				}

				printerModelCell.InitWithTitle(printerModelTitle, order);
				printerModelCell.OnPrintSettingsCellClickHandler += PrinterModelCellButtonHandler;
				if (i == PrinterModelsList.Count - 1)
				{
					printerModelCell.Divider.gameObject.SetActive(false);
				}
				PrinterModelCellList.Add(printerModelCell);
			}

			// CurrentPrinterModel belongs to CurrentPrinterMaker's list, so it is reselected only
			// when that maker's models are the ones shown.
			if(PrinterModelsList.Count > 0 && OpenedPrinterMaker == CurrentPrinterMaker)
			{
				SelectPrinterModel(CurrentPrinterModel);
			}
		}
	}

	private void LoadOutputServiceNames()
	{
		if (OutputNames == null)
		{
		    // Entries must follow OutputOption order, since enum ordinals index this list.
		    OutputNames = new List<string>() {TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_WEB"),
		        TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_MAKERBOT"),
		        TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_DROPBOX"),
		        TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_GOOGLEDRIVE"),
		        TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_AUTODESK123")
		    };
		}
		// Refreshed on every call, unlike OutputNames.
		OtherPrinterOption = (TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER"));
	}

	/// <summary>
	/// Any failure while reading or parsing leaves both printer collections empty instead of
	/// propagating.
	/// </summary>
	public void LoadPrinters()
	{
		try
		{
			TextAsset asset = Resources.Load<TextAsset>("Info/PrinterTypes.json");

			if (asset == null)
			{
				throw new Exception("Failed to read PrinterTypes.json");
			}

			StreamReader reader = new StreamReader(new MemoryStream(asset.bytes));
			string content = reader.ReadToEnd();
			reader.Close();

			// Parse json and save printer data
			List<MiniJSON.Json.EntryInfo> entries = new List<MiniJSON.Json.EntryInfo>();
			// The entries list is filled with one record per parsed key, giving its key, value and
			// the dictionary it belongs to; parents are compared by reference below.
			Dictionary<string, object> json = MiniJSON.Json.Deserialize(content, entries) as Dictionary<string, object>;
			List<string> printersMaker = new List<string>();
			PrinterMakersData = new Dictionary<string, Dictionary<string, object>[]>();

			// Top-level entries are makers; for each one, the inner loop rescans all entries for
			// those whose parent is that maker's dictionary, so cost grows with the square of the
			// entry count.
			for (int i = 0; i < entries.Count; i++)
			{
			  	if (entries[i].parent == json)
				{
					// Printer maker name
					string makerName = entries[i].key;

					// Add a maker to the list
					printersMaker.Add(makerName);

					// Save reference to the maker dictionary
					Dictionary<string, object> makerDictionary = (Dictionary<string, object>) entries[i].value;

					// Create a list for the models
					List<Dictionary<string, object>> validModels = new List<Dictionary<string, object>>();

					// Look for models
					for (int j = 0; j < entries.Count; j++)
					{
						if (entries[j].parent == makerDictionary)
						{
							// Find model name
							string modelName = entries[j].key;

							// Each key is the value of the printer
							Dictionary<string, object> printerDictionary = (Dictionary<string, object>) makerDictionary[modelName];
							
							// We also set its name to assign it to the item later
							printerDictionary["name"] = modelName;

							// Add to the list to be added to the printer data property
							validModels.Add(printerDictionary);
						}
					}

					// Each maker key has an array of printers
					PrinterMakersData[makerName] = validModels.ToArray();
				}
			}

			// The "other" option goes last and has no PrinterMakersData entry; JSON with makers A
			// and B yields [A, B, Other].
			printersMaker.Add("" + OtherPrinterOption);
			// Transform the printers to a list
			PrinterMakersList = printersMaker.ToList();
		}
		catch (Exception e)
		{
			// With empty lists, CreatePrinterMakerTable makes no cells, and CreateOutputTable's
			// Contains check skips opening a maker.
			Debug.Log("Failed to read or parse PrinterTypes.json  (" + e + "), no printers will be available");

			PrinterMakersList = new List<string>(0);
			PrinterMakersData = new Dictionary<string, Dictionary<string, object>[]>();
		}
	}

	private void LoadPrinterModels()
	{
		string selectedMaker = OpenedPrinterMaker;
		int validItems = 0;

		// The "other" option has no data, so validItems stays 0 and the three lists come out
		// empty.
		if (selectedMaker != OtherPrinterOption)
		{
			validItems = PrinterMakersData[selectedMaker].Length;
		}

		PrinterModelsList = new List<string>();
		PrinterSizesList = new List<Vector3>();
		PrinterTimeFactorsList = new List<float>();

		for (int i = 0; i < validItems; i++)
		{
			Dictionary<string, object> dict = PrinterMakersData[selectedMaker][i];

			// Name
			PrinterModelsList.Add("" + dict["name"]);

			// Size is an array of three doubles that are converted into a Vector3
			List<object> size = (List<object>) dict["size"];
			// Convert.ToSingle accepts whichever boxed numeric type the parser produced; the size
			// array needs at least three elements.
			PrinterSizesList.Add(new Vector3(Convert.ToSingle(size[0]), Convert.ToSingle(size[1]), Convert.ToSingle(size[2])));

			// Time factor
			PrinterTimeFactorsList.Add(Convert.ToSingle(dict["timeFactor"]));
		}
	}


	#region User events
	//---------------------------------------- UI Buttons ------------------------------------------

	public void PrinterMakerCellButtonHandler(PrintSettingsCell cell)
	{
		// Clicking the maker that is already open does nothing.
		if (OpenedPrinterMaker != cell.Title.text)
		{
			OpenPrinterMakerMenu(cell.Title.text);
		}
	}

	public void PrintOutputCellButtonHandler(PrintSettingsCell cell)
	{
		if (OpenedPrintOutput != cell.Title.text)
		{
			OpenPrintOutputMenu(cell.Title.text);
		}
	}

	public void PrinterModelCellButtonHandler(PrintSettingsCell cell)
	{
		// Only the title is compared, so a model whose title equals the current model is ignored
		// even when it is listed under another maker.
		if (CurrentPrinterModel != cell.Title.text)
		{
			SelectPrinterModel(cell.Title.text);
		}
	}

	public void PrintOutputConnectServicesButtonHandler(PrintSettingsCell cell)
	{
	}

	public void DoneButtonHandler()
	{
        // Hides the canvas directly, so open keeps its value and no close event is logged, unlike
        // Close.
        gameObject.SetActive(false);
	}
	
	#endregion

	#region Some logic

	/// <summary>
	/// Opens the new maker cell, then closes the previously open left-pane cell: the old maker if
	/// it differs, otherwise the open output. It records the state and rebuilds the right pane with
	/// the maker's models.
	/// </summary>
	private void OpenPrinterMakerMenu(string printerMaker)
	{
		if (!string.IsNullOrEmpty(printerMaker))
		{
			PrintSettingsMenuCell cell = PrinterMakerCellList[PrinterMakersList.IndexOf(printerMaker)];
			cell.Open();

			if (!string.IsNullOrEmpty(OpenedPrinterMaker) && OpenedPrinterMaker != printerMaker)
			{
				PrintSettingsMenuCell closeCell = PrinterMakerCellList[PrinterMakersList.IndexOf(OpenedPrinterMaker)];
				closeCell.Close();
			}
			else if (!string.IsNullOrEmpty(OpenedPrintOutput))
			{
				PrintSettingsMenuCell closeCell = PrintOutputCellList[OutputNames.IndexOf(OpenedPrintOutput)];
				closeCell.Close();
			}

			OpenedPrinterMaker = printerMaker;
			OpenedPrintOutput = string.Empty;
			
			CleanRightPane();
			RightPaneTopTitle.text = printerMaker;
			RightPaneBottomTitle.gameObject.SetActive(false);
			LoadPrinterModels();
			CreatePrinterModelsTable();
		}
	}

	/// <summary>
	/// Closes whichever left-pane cell is open, then switches the current output and shows its
	/// service cell.
	/// </summary>
	private void OpenPrintOutputMenu(string output)
	{
		if (!string.IsNullOrEmpty(output))
		{
			if (!string.IsNullOrEmpty(OpenedPrinterMaker))
			{
				PrintSettingsMenuCell closeCell = PrinterMakerCellList[PrinterMakersList.IndexOf(OpenedPrinterMaker)];
				closeCell.Close();
			}
			else if (!string.IsNullOrEmpty(OpenedPrintOutput))
			{
				PrintSettingsMenuCell closeCell = PrintOutputCellList[OutputNames.IndexOf(OpenedPrintOutput)];
				closeCell.Close();
			}

			// Deselect the print output
			PrintSettingsCell cellToDeselect = PrintOutputCellList[(int) CurrentPrintOutput];
			cellToDeselect.Unselect();

			OpenedPrinterMaker = string.Empty;
			OpenedPrintOutput = output;

			// CurrentPrintOutput is the enum representation of string output
			CurrentPrintOutput = (OutputOption) OutputNames.IndexOf(output);

			CleanRightPane();
			RightPaneTopTitle.text = output;
			RightPaneBottomTitle.gameObject.SetActive(false);
			CreateOutputServiceTable();

			PrintSettingsMenuCell cell = PrintOutputCellList[OutputNames.IndexOf(output)];
			cell.Open();

			// Select the new output
			cell.Select();
		}
	}

	private void OpenDefaultPrinter()
	{
		if (PrinterMakerCellList != null && PrinterMakerCellList.Count > 0)
		{
			// Uses the first cell's title, which matches PrinterMakersList[0].
			OpenPrinterMakerMenu(PrinterMakerCellList[0].Title.text);
		}
	}

	/// <summary>
	/// Moves the selection highlight to the given model and its maker, making the opened maker
	/// current. The model must be in PrinterModelsList, and OpenedPrinterMaker must be in
	/// PrinterMakersList. When called from Awake the maker is unchanged, so its cell is unselected
	/// and then selected again.
	/// </summary>
	private void SelectPrinterModel(string printerModel)
	{
		if (!string.IsNullOrEmpty(printerModel))
		{
			// Deselect current model that is not null and the cells tables match (needed after the local storage initialization)
			if(!string.IsNullOrEmpty(CurrentPrinterModel) && OpenedPrinterMaker == CurrentPrinterMaker)
			{
				PrintSettingsCell printerModelCell = PrinterModelCellList[ PrinterModelsList.IndexOf( CurrentPrinterModel )];
				printerModelCell.Unselect();
			}

			// Deselect current maker that is not null
			if(!string.IsNullOrEmpty(CurrentPrinterMaker))
			{
				// Unselects the previous maker cell so that only one maker shows as selected.
				PrintSettingsCell printerModelCell = PrinterMakerCellList[ PrinterMakersList.IndexOf( CurrentPrinterMaker )];
				printerModelCell.Unselect();
			}

			CurrentPrinterMaker = OpenedPrinterMaker;
			CurrentPrinterModel = printerModel;
			
			PrintSettingsCell makerCell = PrinterMakerCellList[PrinterMakersList.IndexOf(CurrentPrinterMaker)];
      makerCell.Select();

			PrintSettingsCell modelCell = PrinterModelCellList[ PrinterModelsList.IndexOf( CurrentPrinterModel ) ];
			modelCell.Select();
		}
	}

	#endregion


	/// <summary>
	/// Unselects every cell in the list and then selects the given one; a null list or cell skips
	/// that step.
	/// </summary>
	private void HighlightMenuCell(PrintSettingsMenuCell cell, List<PrintSettingsMenuCell> cellList)
	{
		if(cellList != null)
		{
			foreach( PrintSettingsMenuCell printerCell in cellList )
			{
				printerCell.Unselect();
			}
		}
		if (cell != null)
		{
			cell.Select();
		}
	}

	private void SetConnectText()
	{
	}




	#region Integrated pane handling this for now
	private void CleanAllPanes()
	{
		CleanLeftPane();
		CleanRightPane();
	}

	private void CleanLeftPane()
	{
		CleanPane( LeftPaneTopGroup );
		CleanPane( LeftPaneBottomGroup );

		// Cleared rather than set to null; the Create methods replace these lists with new ones.
		if( PrinterMakerCellList != null ) {
		PrinterMakerCellList.Clear();
		}

		if(PrintOutputCellList != null) {
			PrintOutputCellList.Clear();
		}
	}

	private void CleanRightPane()
	{
		CleanPane( RightPaneTopGroup );
		CleanPane( RightPaneBottomGroup );
		// Cleared immediately so that IndexOf lookups never reach cells that are queued for
		// destruction.
		if(PrinterModelCellList != null){
			PrinterModelCellList.Clear();
		}
	}

	private void CleanPane(RectTransform pane)
	{
		if(pane != null)
		{
			// Iterating the children while calling Destroy works because Unity defers destruction
			// until the end of the frame, so the destroyed children stay in the hierarchy until
			// then.
			foreach(Transform child in pane.transform)
			{
				Destroy(child.gameObject);
			}
		}
	}
	#endregion
}
