/*
 * Loads, rearranges and saves a device's home-screen icon layout, held as a list of IconPage
 * objects in which page 0 is the main page. LoadFromDevice reads the layout through springboard
 * services, fills DictAppType from the installed applications, and turns each entry into an
 * IconItem or IconList through ConvertItem and ConvertList. LoadFromPlist merges a saved layout
 * into the current one, and LoadByIntelligent regroups icons into genre folders and new pages.
 * SaveToDevice and SaveToPlist write mListIconPages back through ConvertIconStructToObject.
 * DictAppType must be filled by LoadFromDevice before a plist load, and each loader ends with
 * AddPage appending one blank trailing page.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
	/// <summary>
	/// Iphone Icon.
	/// </summary>
	public class iPhoneIcon : IDisposable
	{
		/// <summary>
		/// Maps an application identifier to its ApplicationType. Only LoadFromDevice fills it;
		/// ConvertItem reads it to set AppType and, on plist loads, to drop items whose app is not
		/// installed.
		/// </summary>
		private Dictionary<string, quameVik.CoreFoundation.ApplicationType> DictAppType = new Dictionary<string, ApplicationType>();
		/// <summary>
		/// Pages in display order; index 0 is the main page, which LoadByIntelligent,
		/// GetCurrentSettingPage and RemoveIconToOtherPage all skip.
		/// </summary>
		private List<IconPage> mListIconPages = new List<IconPage>();

		private iPhoneDevice mclsPhoneObject;				//The iphone object.
		/// <summary>
		/// Stays Vertical until LoadFromDevice reads the device orientation; AddPage and
		/// GetPageType use it to choose between iPad and iPadH pages.
		/// </summary>
		private iOrientation mOrientation = iOrientation.Vertical;		//The Springboard orientation
		/// <summary>
		/// Name given to a generated folder when the genre of its first item is null or empty.
		/// </summary>
		private string mstrFolder = LanguageHelper.TextFolder;
		private string _TextTool = LanguageHelper.TextApp;
		/// <summary>
		/// Bundle identifier to display name, filled as a side effect of ConvertItem; a duplicate
		/// identifier keeps the last name read. LoadFromDevice clears it before each reload.
		/// </summary>
		private Dictionary<string, string> _DictDisplayName = new Dictionary<string, string>();

		public Dictionary<string,string> DictDisplayName {
			get { return this._DictDisplayName; }
		}

		public string TextFolder {
			get { return mstrFolder; }
			set { mstrFolder = value; }
		}

		public string TextTool {
			get { return _TextTool; }
			set { _TextTool = value; }
		}

		/// <summary>
		/// The setter replaces the list reference itself, and LoadFromPlist and LoadByIntelligent
		/// also swap in a new list, so a caller holding the old reference no longer sees the
		/// layout.
		/// </summary>
		public List<IconPage> ListPages {
			get { return mListIconPages; }
			set { mListIconPages = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="quameVik.Device.iPhoneIcon"/> class.
		/// </summary>
		/// <param name="device">Device.</param>
		public iPhoneIcon(iPhoneDevice device)
		{
			mclsPhoneObject = device;
		}

		/// <summary>
		/// Gets or sets the Iphone.
		/// </summary>
		/// <value>The phone.</value>
		public iPhoneDevice Device {
			get { return mclsPhoneObject; }
			set { mclsPhoneObject = value; }
		}

		/// <summary>
		/// Reset the sort index of the icon
		/// </summary>
		/// <param name="item">Item.</param>
		private void ReSortIconIndex(IconItem item )
		{
			// Gives the item a fixed rank from the bundle identifier: each listed identifier gets
			// 1 to 21, four of them share 21, and any other identifier gets 22. For example
			// "com.apple.Pages" yields 10.
			int intRet = 0;
			string text = item.BundleIdentifier;
			switch (text)
			{
				case "com.apple.appstore":
					intRet = 1;
					break;
				case "com.apple.sidecar.display-thin":
					intRet = 2;
					break;
				case "bundle.identifier.3":
					intRet = 3;
					break;
				case "bundle.identifier.4":
					intRet = 4;
					break;
				case "com.bayer.app.miedo":
					intRet = 5;
					break;
				case "com.apple.HealthApp":
					intRet = 6;
					break;
				case "com.apple.airport.appmanager":
					intRet = 7;
					break;
				case "com.apple.VoiceMemos":
					intRet = 8;
					break;
				case "com.apple.MobileSMS.MessagesMapAccessory":
					intRet = 9;
					break;
				case "com.apple.Pages":
					intRet = 10;
					break;
				case "com.apple.podcasts.PodcastSubscriptionExtensionWatch.watchkitapp":
					intRet = 11;
					break;
				case "bundle.identifier.12":
					intRet = 12;
					break;
				case "com.apple.PhotosApp":
					intRet = 13;
					break;
				case "bundle.identifier.14":
					intRet = 14;
					break;
				case "com.apple.mobilenotes.NotesWidget":
					intRet = 15;
					break;
				case "com.apple.mobilenotes":
					intRet = 16;
					break;
				case "com.purplefish.mail":
					intRet = 17;
					break;
				case "com.apple.camera-share-extension":
					intRet = 18;
					break;
				case "bundle.identifier.19":
					intRet = 19;
					break;
				case "com.apple.PhotoSearch":
					intRet = 20;
					break;
				case "com.apple.Music":
				case "com.apple.mobileslideshow":
				case "bundle.identifier.21":
				case "com.apple.shortcuts.RunShortcutsMessagesExtension":
					intRet = 21;
					break;
				default:
					intRet = 22;
					// Unranked identifiers are written to debug output so they can be spotted
					// while testing.
					System.Diagnostics.Debug.Print(item.BundleIdentifier);
					break;
			}
			item.SortIndex = intRet;
		}

		/// <summary>
		/// Convert the Plist dictionary to the IconItem object.
		/// </summary>
		/// <param name="dict">Dictionary.</param>
		/// <param name="blnIncludeFileSharingApp">If set to <c>true</c> BLN include file sharing app.</param>
		/// <returns>The Icon item.</returns>
		private IconItem ConvertItem(Dictionary<object,object> dict,bool blnIncludeFileSharingApp)
		{
			// Each key of the plist dictionary is read inside its own try block, so one bad value,
			// such as an iconModDate that is not a DateTime, is logged and the remaining keys are
			// still read.
			IconItem item=new IconItem();
			foreach(KeyValuePair<object,object> entry in dict)
			{
				try {
				if(entry.Key.ToString()=="bundleIdentifier")
				{
					item.BundleIdentifier=entry.Value.ToString();
					if(item.BundleIdentifier.Contains("apple"))
					{
						// The rank is set only when the identifier contains "apple"; other items
						// keep IconItem's default SortIndex.
						ReSortIconIndex(item);
					}
				}
				else if(entry.Key.ToString()=="displayIdentifier")
				{
					item.DisplayIdentifier=entry.Value.ToString();
					// If the identifier is not in DictAppType, AppType keeps its default here,
					// though the error-icon rule below can still set it to User.
					if(DictAppType.ContainsKey(item.DisplayIdentifier))
					{
						item.AppType=DictAppType[item.DisplayIdentifier];
					}
				}
				else if(entry.Key.ToString()=="displayName")
				{
					item.DisplayName=entry.Value.ToString();
				}
				else if(entry.Key.ToString()=="iconModDate")
				{
					item.IconModDate=(DateTime)entry.Value;
				}
				else if(entry.Key.ToString()=="webClipURL")
				{
						// A webClipURL key marks a web clip; its genre is fixed to "System
						// Webclips", which LoadByIntelligent later groups on.
						item.AppType=ApplicationType.System;
						item.IsWebClip=true;
						item.Genre="System Webclips";
						// Clearing the parameter exempts web clips from the not-installed check
						// below, since a web clip never appears among the installed applications;
						// this holds even if webClipURL comes before the identifier keys.
						blnIncludeFileSharingApp=false;
				}
				else if(entry.Key.ToString()=="listType" && string.Compare(entry.Value.ToString(),"newsstand")==0)
				{
					item.IsNewsstand=true;
				}
				} catch(Exception ex) {
					Common.LogException(ex.ToString(),"iPhone.ConvertItem");
				}
				
			}

				//As a icon must have been added before ,or it will not be installed now
			bool blnErrorIcon=false;
			// Exact key counts matter: a dictionary with only displayIdentifier, or with only
			// displayIdentifier and displayName, has no bundle data and is flagged as an error
			// icon treated as a user app.
			if(dict.Count==1 && dict.ContainsKey("displayIdentifier"))
			{
				blnErrorIcon=true;
			}
			else if(dict.Count==2 && dict.ContainsKey("displayIdentifier") && dict.ContainsKey("displayName"))
			{
				blnErrorIcon=true;
			}

			if(blnErrorIcon)
			{
				item.IsErrorIcon=true;
				item.AppType=ApplicationType.User;
			}

			// On plist loads, an item whose display identifier and bundle identifier are both
			// unknown to DictAppType is marked empty so callers leave it out of the layout.
			if(blnIncludeFileSharingApp && !DictAppType.ContainsKey(item.DisplayIdentifier) && !DictAppType.ContainsKey(item.BundleIdentifier))
			{
				item.IsEmpty=true;
			}

			if(!string.IsNullOrEmpty(item.BundleIdentifier))
			{
				_DictDisplayName[item.BundleIdentifier]=item.DisplayName;
			}

			return item;
		}

		/// <summary>
		/// Convert the Plist dictionary to the IconList object.
		/// </summary>
		/// <param name="dict">Dictionary.</param>
		/// <param name="blnIncludeFileSharingApp">If set to <c>true</c> BLN include file sharing app.</param>
		/// <returns>The IconList object.</returns>
		private IconList ConvertList(Dictionary<object,object> dict,bool blnIncludeFileSharingApp)
		{
			// Any failure while reading the folder is logged and the partly filled list is still
			// returned to the caller.
			IconList list=new IconList(mclsPhoneObject.ProductType);
			try
			{
				foreach(KeyValuePair<object,object> entry in dict)
				{
					string key=entry.Key.ToString();
					if(key=="displayName")
					{
						list.DisplayName=entry.Value.ToString();
					}
					else if(key=="listType")
					{
						try
						{
							// The parse ignores case; an unrecognised list type is swallowed and
							// ListType keeps its default.
							list.ListType=(iListType)Enum.Parse(typeof(iListType),entry.Value.ToString(),true);
						}
						catch(Exception){
			
						}
					}
					else if(key=="iconLists")
					{
						// iconLists is a list of folder pages, each a list of item dictionaries,
						// and all pages are flattened into one Items list. Index restarts at 0 for
						// every folder page, so two pages of three items give 0, 1, 2, 0, 1, 2.
						foreach(object pages in (entry.Value as IEnumerable))
						{
							int intIndex=0;
							foreach(Dictionary<object,object> page in (pages as IEnumerable))
							{
								IconItem item=ConvertItem(page,blnIncludeFileSharingApp);
								item.Index=intIndex;
								// Items marked empty, which only happens on plist loads, are
								// neither added nor counted.
								if(!item.IsEmpty)
								{
									list.Items.Add(item);		
									intIndex++;
								}
							}
						}
					}
				}
				// Only folders are flagged empty when they have no items; an empty newsstand list
				// is kept.
				if(list.Items.Count==0 && list.ListType==iListType.folder)
				{
					list.IsEmpty=true;
				}

			}
			catch(Exception ex)
			{
				Common.LogException(ex.ToString(),"iPhone.ConvertList");
			}
			return list;
		}

		/// <summary>
		/// Update the page index after the delete or add operateion
		/// </summary>
		public void UpdatePageNumber()
		{
			// Renumbers pages 0 to n-1 in list order; call it after inserting, removing or moving
			// pages so each Index matches its position.
			int intIndex = 0;
			foreach(IconPage page in mListIconPages)
			{
				page.Index=intIndex ;
				intIndex++;
			}
		}

		/// <summary>
		/// Add the page.
		/// </summary>
		public void AddPage()
		{
			IconPage p = new IconPage ();
			// The new page's Index is the current count, so it is correct only when the existing
			// pages are already numbered 0 to n-1.
			p.Index = mListIconPages.Count ;
			// On a non-iPad product every added page is of the plain iPhone type, whatever
			// GetPageType would give for the device.
			if (mclsPhoneObject.ProductType.StartsWith ("iPad", StringComparison.OrdinalIgnoreCase)) {
				if (mOrientation == iOrientation.Vertical || mOrientation == iOrientation.Vertical_180) {
					p.PageType = iPageType.iPad;
				} else {
					p.PageType = iPageType.iPadH;
				}
			} else {
				p.PageType = iPageType.iPhone;
			}
			mListIconPages.Add (p);
		}

		/// <summary>
		/// Load the icon layout from the device
		/// </summary>
		/// <returns>The from device.</returns>
		public bool LoadFromDevice()
		{
			// Uses the cached application list rather than asking the device to reload it.
			return LoadFromDevice(false);
		}
		
		/// <summary>
		/// Load the icon layout from the device
		/// </summary>
		/// <returns>The from device.</returns>
		/// <param name="blnReload">If set to <c>true</c> BLN reload.</param>
		public bool LoadFromDevice(bool blnReload)
		{
			bool blnRet = false;
			bool blnMountImage = false;
			object ret;

			// At most two attempts: if services start but the layout is not an Array, services are
			// closed, the code waits one second and tries once more. A second failure, or a
			// failure to start services, returns false with the layout untouched.
			while (true)
			{
				if (mclsPhoneObject.StartSpringboardservices () == false)
				{
					return false;
				}
		
				ret = mclsPhoneObject.GetHomeScreenIconLayout ();
			
				if (ret != null && ret is Array)
				{
					break;
				}
				else
				{
					mclsPhoneObject.CloseSpringboardservices ();
				}
		
				if (blnMountImage)
				{
					return false;
				}
				
				blnMountImage = true;
				quameVik.CoreFoundation.Utility.WaitSeconds(1);
			}
			
			// When IsVshostMode returns true, the raw layout is written to result.plist on the
			// desktop; SaveToDevice reads that same file back in that mode.
			if(Common.IsVshostMode())
			{
				CoreFoundation.WritePlist(ret, System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),@"result.plist"));
			}

			// The orientation is read once and applied to every page built below.
			mOrientation = (iOrientation)mclsPhoneObject.GetInterfaceOrientation ();
			
			try
			{
				// State is cleared before rebuilding, so an exception further on leaves a partial
				// layout and the method returns false.
				mListIconPages.Clear ();
				DictAppType.Clear ();
				_DictDisplayName.Clear();

				// blnReload is passed on so a caller can force the installed-application list to
				// be read again; a duplicate identifier keeps the last type listed.
				foreach(quameVik.CoreFoundation.PackageInfo p in mclsPhoneObject.InstalledApplications(quameVik.CoreFoundation.ApplicationType.Any,blnReload).Values)
				{
					DictAppType[p.Identifier] = p.ApplicationType;
				}

				int pageIndex = 0;
				// The layout is an array of pages, each an array of entries; entries holding
				// iconLists are folders, all others single icons.
				foreach (object page in (ret as IEnumerable))
				{
					IconPage p = new IconPage ();
					p.Orientation = mOrientation ;
					p.PageType = GetPageType (mclsPhoneObject.ProductType, mOrientation, pageIndex);
					int IconIndex = 0;
					foreach (Object object1 in (page as IEnumerable))
					{
						Dictionary<object,object> dict = object1 as Dictionary<object,object>;
						IconBase iconObj = null;
						// A null entry becomes an empty folder so it keeps its slot; ConvertList
						// then flags it empty because it has no items and is of folder type.
						if(object1==null)
						{
							dict=new Dictionary<object,object>();
							dict.Add("displayName",String.Empty);
							dict.Add("listType","folder");
							dict.Add("iconLists",new List<object>());
						}

						if(dict.ContainsKey("iconLists"))
						{
							ConvertList(dict,false);
							// The flag is false, so on device loads no item is dropped for being
							// unknown to DictAppType.
							iconObj = ConvertList(dict,false);
						}
						else
						{
							iconObj = ConvertItem(dict,false);
						}

						// The index counts every entry, placeholders included, so positions match
						// the device's own order.
						iconObj.Index = IconIndex;
						p.ListIcons.Add(iconObj);
						IconIndex++;
					}
					p.Index=pageIndex;
					mListIconPages.Add (p);
					pageIndex++;
				}
				AddPage ();
				blnRet = true;
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(),"iPhone.LoadFromDevice");
			}
			return blnRet;
		}
	

		/// <summary>
		/// Loads from plist.
		/// </summary>
		/// <returns><c>true</c>, if from plist was loaded, <c>false</c> otherwise.</returns>
		/// <param name="strPlist">String plist.</param>
		public bool LoadFromPlist(string strPlist)
		{
			bool blnRet = false;
			try
			{
				// The parsed plist must have more than one top-level page as an Array or
				// ArrayList; with zero or one page the method returns false and the current layout
				// is kept.
				object piArrayInstance=CoreFoundation.ManagedPropertyListFromXMLData(strPlist);
				if(piArrayInstance!=null && !((piArrayInstance is Array && ((Array)piArrayInstance).Length <=1) || (piArrayInstance is ArrayList && ((ArrayList)piArrayInstance).Count <=1)))
				{
					// Collects the display identifiers of every item named in the plist, including
					// those dropped as not installed, so the merge below does not add them back.
					List<string> ListIAppBundle= new List<string>();
					List<IconPage> listNewPage=new List<IconPage>();
					int pageIndex = 0;
					foreach (object page in (piArrayInstance as IEnumerable))
					{
						IconPage p = new IconPage ();
						p.Orientation = mOrientation ;
						p.PageType = GetPageType (mclsPhoneObject.ProductType, mOrientation, pageIndex);
						int IconIndex = 0;
						foreach (object object1 in (page as IEnumerable))
						{
							Dictionary<object,object> dict = object1 as Dictionary<object,object>;
							IconBase iconObj = null;

							// With the flag true, items for apps missing from DictAppType come
							// back empty, so LoadFromDevice must have run first or every normal
							// app would be dropped.
							if(dict.ContainsKey("iconLists"))
							{
								iconObj = ConvertList(dict ,true);
							}
							else
							{
								iconObj = ConvertItem(dict ,true);
							}

							iconObj.Index = IconIndex;

							// Empty icons take no slot, and IconIndex advances only for icons that
							// are kept.
							if(!iconObj.IsEmpty)
							{
								p.ListIcons.Add(iconObj);
								IconIndex++;
							}

							if(iconObj is IconItem)
							{
								ListIAppBundle.Add(((IconItem)iconObj).DisplayIdentifier);
							}
							else
							{
								foreach(IconItem i in ((IconList)iconObj).Items)
								{
									ListIAppBundle.Add(i.DisplayIdentifier);
								}
							}

						}
						p.Index=pageIndex;

						// Empty pages are dropped, except that with VersionNumber below 500 an
						// empty second page is kept. Example: main, empty, A gives main, empty, A
						// below 500 and main, A otherwise.
						if(!p.IsEmpty|| (mclsPhoneObject.VersionNumber <500 && listNewPage.Count==1))
						{
							listNewPage.Add (p);
							pageIndex++;
						}
					}

					// Every icon in the current layout that the plist does not name is added to
					// the first non-main page with room, so apps installed since the plist was
					// saved are kept; items in the current folders are added one by one, without
					// their folder.
					foreach (IconPage p in mListIconPages)
					 {
						foreach (IconBase item in p.ListIcons)
						 {
						 	if(item is IconItem)
							{
								if(!ListIAppBundle.Contains(((IconItem)item).DisplayIdentifier))
								{
									GetCurrentSettingPage(listNewPage).ListIcons.Add(((IconItem)item));
								}
							}
							else
							{
								foreach(IconItem i in ((IconList)item).Items)
								{
									if(!ListIAppBundle.Contains(i.DisplayIdentifier))
									{
										GetCurrentSettingPage(listNewPage).ListIcons.Add(((IconItem)i));
									}
								}
							}

						 }
					}

					mListIconPages.Clear();
					// The merged pages replace the current list, and AddPage then appends the
					// blank trailing page.
					mListIconPages = listNewPage;
					AddPage();
					blnRet=true;
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(),"iPhone.LoadFromPlist");
			}
			return blnRet ;
		}

		/// <summary>
		/// Generate a new page.
		/// </summary>
		/// <returns>The page.</returns>
		/// <param name="strProductType">String product type.</param>
		/// <param name="orienttation">Orienttation.</param>
		private IconPage GeneratePage(string strProductType, iOrientation orienttation)
		{
			// Passing -1 as the page index keeps the result from ever being a Main page; Index is
			// left unset and is assigned later by LoadByIntelligent.
			return new IconPage()
			{
				Orientation = orienttation,
				PageType = GetPageType(strProductType, orienttation, -1)
			};
		}

		/// <summary>
		/// Loads the iPhone layout  by Intelligent layout.
		/// </summary>
		/// <param name="para">Parameter.</param>
		public bool LoadByIntelligent(IntelligentPara para)
		{
			// Starts as true; only an exception turns the result to false.
			bool blnRet = true;
			try
			{
				// User applications keyed by bundle identifier supply the genre data used below.
				Dictionary<string,FileSharingPackageInfo> userpkgs=mclsPhoneObject.InstalledApplications(ApplicationType.User, false);
				
				List<IconPage> NewListIconPages=new List<IconPage>();
				List<IconBase> IconStore=new List<IconBase>();
				// Page 0 is never touched, while the last page, usually the blank one AddPage
				// appended, is included. Pages 1 to 3 may be skipped by the Ignore flags; they are
				// put back unchanged further down.
				for(int i=1;i<=mListIconPages.Count-1;i++)
				{
					if(i==1 && para.IgnoreFirstPage)
					{
						continue;
					}
					
					if(i==2 && para.IgnoreSecondPage)
					{
						continue;
					}
					
					if(i==3 && para.IgnoreThirdPage)
					{
						continue;
					}
					
					foreach(IconBase icon in mListIconPages[i].ListIcons)
					{
						if(icon is IconList)
						{
							// A folder is kept whole when IgnoreFolder is set or it is a
							// newsstand; otherwise it is broken into its items.
							if(para.IgnoreFolder || ((IconList)icon).ListType==iListType.newsstand)
							{
								IconStore.Add(icon);
							}
							else
							{
								foreach(IconItem item in ((IconList)icon).Items)
								{
									if(userpkgs.ContainsKey(item.BundleIdentifier))
									{
										// A genre is set only for user apps whose GenreId is in
										// GenreIds, or for every user app when GenreIds is null;
										// other items keep the Genre they already had.
										if(para.GenreIds==null || para.GenreIds.Contains(userpkgs[item.BundleIdentifier].GenreId))
										{
											item.Genre=userpkgs[item.BundleIdentifier].Genre ;
										}
									}
									IconStore.Add(item);
								}
							}
						} 
						else
						{
							IconItem item=icon as IconItem;
							if(userpkgs.ContainsKey(item.BundleIdentifier))
							{
								if(para.GenreIds==null || para.GenreIds.Contains(userpkgs[item.BundleIdentifier].GenreId))
								{
									item.Genre=userpkgs[item.BundleIdentifier].Genre ;
								}
							}
							IconStore.Add(icon);
						}
					}
				}

				// The grouping pass below only ever joins an item with its neighbour, so only
				// items that this sort places next to each other can share a folder.
				IconStore.Sort(new IconGenreSort());

				List<IconBase> NewIconStore=new List<IconBase>();
				IconList tempIconList=null;
				// One pass builds folders from runs of neighbouring eligible items with equal
				// Genre; a full folder is closed and a new one started, and a lone item with no
				// matching neighbour stays loose. Example: genres Games, Games, Games, News give
				// one Games folder of three items and a loose News item.
				for(int i=0;i<=IconStore.Count-1;i++)
				{
					IconBase item=IconStore[i];
					if(item is IconList)
					{
						NewIconStore.Add(item);
					}
					else
					{
						IconItem iconItem=item as IconItem;
						// With AutoRangeUnknownGenre, an item is eligible if it is not a user app
						// or has a non-empty genre; without it, only items with a non-empty genre
						// are eligible.
						if((para.AutoRangeUnknownGenre && (iconItem.AppType!=ApplicationType.User || (iconItem.AppType==ApplicationType.User && iconItem.Genre.Length>0))) || (!para.AutoRangeUnknownGenre && !string.IsNullOrEmpty(iconItem.Genre) ))
						{
							// The next item has the same genre, so this item goes into the open
							// folder, which is created on the first item of the run.
							if(i<IconStore.Count-1 && IconStore[i+1] is IconItem && ((IconItem)IconStore[i+1]).Genre ==iconItem.Genre)
							{
								if(tempIconList==null)
								{
									tempIconList=new IconList(mclsPhoneObject.ProductType);
									tempIconList.DisplayName=iconItem.Genre ;
									if(string.IsNullOrEmpty(tempIconList.DisplayName))
									{
										tempIconList.DisplayName=mstrFolder;
									}
								}
								else if(tempIconList.IsFull)
								{
									NewIconStore.Add(tempIconList);
									tempIconList=new IconList(mclsPhoneObject.ProductType);
									tempIconList.DisplayName=iconItem.Genre ;
									if(string.IsNullOrEmpty(tempIconList.DisplayName))
									{
										tempIconList.DisplayName=mstrFolder;
									}
								}
								tempIconList.Items.Add(item as IconItem);
								
							}
							else
							{
								//Add the tempIconsList to the List	
								if(tempIconList!=null)
								{
									if(tempIconList.IsFull)
									{
										NewIconStore.Add(tempIconList);
										
										tempIconList=new IconList(mclsPhoneObject.ProductType);
										tempIconList.DisplayName=iconItem.Genre ;
										if(string.IsNullOrEmpty(tempIconList.DisplayName))
										{
											tempIconList.DisplayName=mstrFolder;
										}
									}
									tempIconList.Items.Add(item as IconItem);
									NewIconStore.Add(tempIconList);
									tempIconList=null;
								}
								else
								{
									NewIconStore.Add(item);
								}
							}
						}
						else
						{
							// A folder can be open here only because the previous item matched
							// this item's genre, so this item still joins it and closes it.
							if(tempIconList!=null)
							{
								if(tempIconList.IsFull)
								{
									NewIconStore.Add(tempIconList);
									
									tempIconList=new IconList(mclsPhoneObject.ProductType);
									tempIconList.DisplayName=iconItem.Genre ;
									if(string.IsNullOrEmpty(tempIconList.DisplayName))
									{
										tempIconList.DisplayName=mstrFolder;
									}
								}
								tempIconList.Items.Add(item as IconItem);
								NewIconStore.Add(tempIconList);
								tempIconList=null;
							}
							else
							{
								NewIconStore.Add(item);	
							}
						}
					} 
				}
				// The mix of folders and loose items is sorted again before being laid out on
				// pages.
				NewIconStore.Sort(new IconGenreSort());

				// Pages are created only when there is an icon to place, so an empty store
				// produces no generated page at all.
				IconPage tempIconPage=null;
				foreach(IconBase iconBase in NewIconStore)
				{
					if(tempIconPage==null)
					{
						tempIconPage=GeneratePage(mclsPhoneObject.ProductType,mOrientation);
					}
					else if(tempIconPage.IsFull)
					{
						NewListIconPages.Add(tempIconPage);
						tempIconPage=GeneratePage(mclsPhoneObject.ProductType,mOrientation);
					
					}
					tempIconPage.ListIcons.Add(iconBase);
				}
				if(tempIconPage!=null)
				{
					NewListIconPages.Add(tempIconPage);
				}

				// The original main page goes back at index 0.
				NewListIconPages.Insert(0,mListIconPages[0]);

				int insertIndex=1;

				// With VersionNumber below 500, SetFirstPageEmpty inserts a blank page straight
				// after the main page.
				if(para.SetFirstPageEmpty && mclsPhoneObject.VersionNumber<500)
				{
					NewListIconPages.Insert(insertIndex,GeneratePage(mclsPhoneObject.ProductType,mOrientation));
					insertIndex++;
				}

				if(para.IgnoreFirstPage && mListIconPages.Count>1)
				{
					NewListIconPages.Insert(insertIndex,mListIconPages[1]);
					insertIndex++;
				}

				if(para.IgnoreSecondPage && mListIconPages.Count>2)
				{
					// The second skipped page is moved to at least position 2 when the list is
					// long enough. Example: only IgnoreSecondPage set gives main, first generated
					// page, original page 2.
					if(insertIndex<2 && NewListIconPages.Count>=2)
					{
						insertIndex=2;
					}
					NewListIconPages.Insert(insertIndex,mListIconPages[2]);
					insertIndex++;
				}

				if(para.IgnoreThirdPage && mListIconPages.Count>3)
				{
					if(insertIndex<3 && NewListIconPages.Count>=3)
					{
						insertIndex=3;
					}
					NewListIconPages.Insert(insertIndex,mListIconPages[3]);
					insertIndex++;
				}

				//Remove the Empty page
				List<IconPage> ListRemove=new List<IconPage>();
				// The scan stops at index 2, so the main page and the page after it, which may be
				// a deliberate blank, are kept even when empty.
				for(int i=NewListIconPages.Count-1;i>=2;i--)
				{
					IconPage page=NewListIconPages[i];
					if(page.IsEmpty)
					{
						ListRemove.Add(page);
					}
				}
				
				foreach(IconPage item in ListRemove)
				{
					NewListIconPages.Remove(item);
				}


				int pageIndex=0;
				foreach(IconPage item in NewListIconPages)
				{
						// Each page's icon indexes are reset before the page numbers are assigned.
						item.RestIndex();
						item.Index=pageIndex;
						pageIndex++;
				}

				mListIconPages.Clear();
				// The rebuilt list replaces the current one, and AddPage appends the blank
				// trailing page.
				mListIconPages=NewListIconPages;
				
				AddPage();
			}
			catch (Exception ex)
			{
				blnRet = false;
				Common.LogException(ex.ToString(),"iPhone.LoadByIntelligent");
			}
			return blnRet;
		}

		/// <summary>
		/// Gets the first page after the main page that still has room, or a new page.
		/// </summary>
		/// <returns>The page.</returns>
		/// <param name="list">List.</param>
		private IconPage GetCurrentSettingPage(List<IconPage> list)
		{
			IconPage page = null;
			// Skips the main page at index 0; capacity is RowCount times ColumnCount, so a 4 by 5
			// page holding 19 icons is still chosen.
			for(int i=1;i<=list.Count-1;i++)
			{
				IconPage item=list[i];
				int intMaxIndex=item.RowCount*item.ColumnCount;
				if(item.ListIcons.Count<intMaxIndex)
				{
					page=item;
					break;
				}
			}
			
			if(page==null)
			{
				// The new page gets Index equal to the list count, while its type and orientation
				// keep IconPage's defaults.
				page=new IconPage();
				page.Index=list.Count;
				list.Add(page);
			}
			return page;
		}

		/// <summary>
		/// Save the layout to the file
		/// </summary>
		/// <returns><c>true</c>, if to plist was saved, <c>false</c> otherwise.</returns>
		/// <param name="strPlist">String plist.</param>
		public bool SaveToPlist(string strPlist)
		{
			bool blnRet = true;
			try
			{
				// The true flag writes full item dictionaries, the format LoadFromPlist reads
				// back.
				blnRet = CoreFoundation.WritePlist(ConvertIconStructToObject(true), strPlist);
			}
			catch (Exception ex)
			{
				blnRet = false;
				Common.LogException(ex.ToString(),"iPhone.SaveToPlist");
			}
			return blnRet;
		}

		/// <summary>
		/// Save the layout to the device .
		/// </summary>
		/// <returns><c>true</c>, if to device was saved, <c>false</c> otherwise.</returns>
		public bool SaveToDevice()
		{
			bool blnRet = false;
			try
			{
				// The false flag builds the compact form that is sent to the device.
				object data = ConvertIconStructToObject (false);			
				if (Common.IsVshostMode ())
				{
					// When IsVshostMode returns true, the layout dumped by LoadFromDevice is sent
					// instead of the one built from the pages.
					data=CoreFoundation.ReadPlist_managed(System.IO.Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),@"result.plist"));
				} 									
				mclsPhoneObject.SetHomeScreenIconLayout (data);
				blnRet = true;
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(),"iPhone.SaveToDevice");
			}
			return blnRet;
		}

		/// <summary>
		/// Convert the objects to the dictionary .
		/// </summary>
		/// <returns>The icon struct to object.</returns>
		/// <param name="blnIncludeFileSharingApp">If set to <c>true</c> BLN include file sharing app.</param>
		private object ConvertIconStructToObject(bool blnIncludeFileSharingApp)
		{
			// Builds a list of pages, each a list of entries; an item becomes a dictionary with
			// its displayIdentifier, and with the flag set also its name, date and either
			// bundleIdentifier or, when that is empty, an empty webClipURL that ConvertItem reads
			// back as a web clip.
			List<object> listPages= new List<object>();
			
			foreach (IconPage page in mListIconPages)
			{
				List<object> listIconsPage = new List<object> ();
				
				foreach (IconBase icon in page.ListIcons)
				{
					if(icon is IconItem)
					{
						IconItem item=icon as IconItem;
						Dictionary<object,object> dictIcon=new Dictionary<object, object>();
						dictIcon.Add("displayIdentifier",item.DisplayIdentifier);

						if (blnIncludeFileSharingApp)
						{
							dictIcon.Add("displayName",item.DisplayName);
							dictIcon.Add("iconModDate",item.IconModDate);
							if(item.BundleIdentifier.Length==0)
							{
								dictIcon.Add ("webClipURL","");
							}
							else
							{
								dictIcon.Add("bundleIdentifier",item.BundleIdentifier);
							}
						}
						listIconsPage.Add(dictIcon);
					}
					else 
					{
						IconList list=icon as IconList;
						Dictionary<object,object> dictList=new Dictionary<object, object>();
						dictList.Add("displayName",list.DisplayName);

						List<object> listPage=new List<object>();

						List<object> listItemPage=new List<object>();
						
						// Folder contents take one of four shapes: with the flag, one folder page
						// of full dictionaries; below VersionNumber 700, one page of bare
						// identifiers; otherwise a newsstand gets one page holding an empty
						// string, and other folders are split into pages of 9 identifiers, or 16
						// on an iPad at version 900 or above.
						if(blnIncludeFileSharingApp)
						{
							foreach(IconItem item in list.Items)
							{
								Dictionary<object,object> dictIcon=new Dictionary<object, object>();
								dictIcon.Add("displayIdentifier",item.DisplayIdentifier);
								if (blnIncludeFileSharingApp)
								{
									dictIcon.Add("displayName",item.DisplayName);
									dictIcon.Add("iconModDate",item.IconModDate);
									if(item.BundleIdentifier.Length==0)
									{
										dictIcon.Add ("webClipURL","");
									}
									else
									{
										dictIcon.Add("bundleIdentifier",item.BundleIdentifier);
									}
								}
								listItemPage.Add(dictIcon);
							}
							listPage.Add (listItemPage);
						}
						else if(mclsPhoneObject.VersionNumber <700)
						{
							foreach(IconItem item in list.Items)
							{
								listItemPage.Add(item.DisplayIdentifier);
							}
							listPage.Add (listItemPage);
						}
						else
						{
							if(list.ListType==iListType.newsstand)
							{
								listItemPage.Add("");
								listPage.Add (listItemPage);	
							}
							else
							{
								int intDefaultRows=9;

								if(mclsPhoneObject.IsIPad && mclsPhoneObject.VersionNumber>=900)
								{
									intDefaultRows=16;
								}

								// Example: 20 items with 9 rows give folder pages of 9, 9 and 2. A
								// folder with no items gives -1, so the loop does not run and
								// iconLists stays empty.
								int intCount=Convert.ToInt32(list.Items.Count-1);
								for(int i = 0 ; i<=intCount ;i++) 
								{
									listItemPage.Add(list.Items[i].DisplayIdentifier);
									if(i==intCount || (i+1)%intDefaultRows==0)
									{
										listPage.Add(listItemPage);	
										listItemPage=new List<object>();
									}	
								}
							}
						}
						dictList.Add("iconLists", listPage);
						if(list.ListType==iListType.newsstand)
						{
							dictList.Add("listType","newsstand");
						}
						else
						{
							dictList.Add("listType","folder");
						}

						listIconsPage.Add(dictList);
					}
				}
				
				// Pages with no entries, such as the blank trailing page, are not written. For
				// device output at version 700 or above each page is wrapped in one more list.
				if (listIconsPage.Count != 0)
				{
					if(blnIncludeFileSharingApp || mclsPhoneObject.VersionNumber <700)
					{
						listPages.Add (listIconsPage);
					}
					else
					{
						List<object>listPage=new List<object>();
						listPage.Add (listIconsPage);	
						listPages.Add (listPage);
					}	
				}
			}
			return listPages;
		}

		/// <summary>
		/// Get the page type of the page
		/// </summary>
		/// <returns>The page type.</returns>
		/// <param name="strProductType">String product type.</param>
		/// <param name="orienttation">Orienttation.</param>
		/// <param name="pageIndex">Page index.</param>
		public static iPageType GetPageType(string strProductType, iOrientation orienttation, int pageIndex)
		{
			iPageType pageType = iPageType.Main;
			// Page 0 is always Main, whatever the product type or orientation.
			if (pageIndex == 0)
			{
				pageType = iPageType.Main;
			}
			else if (strProductType.StartsWith ("iPad", StringComparison.OrdinalIgnoreCase))
			{
				if (orienttation == iOrientation.Vertical || orienttation == iOrientation.Vertical_180)
				{
					pageType = iPageType.iPad;
				}
				else
				{
					pageType = iPageType.iPadH;
				}
			} 
			else if (strProductType.StartsWith ("iphone3", StringComparison.OrdinalIgnoreCase))
			{
				// The number taken from the product type is compared with fixed thresholds: 50 or
				// more gives iPhone5 for "iphone3" products; for others, 70 or more gives iPhone6
				// and 50 or more gives iPhone5.
				if ((Convert.ToInt32(quameVik.CoreFoundation.Common.GetDigit(quameVik.CoreFoundation.Common.GetNumber(strProductType)))) >= 50)
				{
					pageType = iPageType.iPhone5;
				}
				else
				{
					pageType = iPageType.iPhone;
				}
			}
			else
			{
				int intProductType= (Convert.ToInt32(quameVik.CoreFoundation.Common.GetDigit(quameVik.CoreFoundation.Common.GetNumber(strProductType))));
				if(intProductType >= 70)
				{
					pageType=iPageType.iPhone6;
				}
				else if(intProductType >= 50)
				{
					pageType=iPageType.iPhone5;
				}
				else
				{
					pageType=iPageType.iPhone;
				}
				
			}
			return pageType;
		}

			#region IDisposable Support
		/// <summary>
		/// Dispose this object to free memory
		/// </summary>
		public void Dispose()
		{
			// Only the cached collections are cleared; the device object is neither disposed nor
			// released.
			mListIconPages.Clear();
			DictAppType.Clear();
			_DictDisplayName.Clear();
			GC.SuppressFinalize(this); 
		}
		#endregion

		/// <summary>
		/// Sets the icon to first page.
		/// </summary>
		/// <param name="dict">Dictionary.</param>
		public void SetIconToFirstPage (Dictionary<string, int> dict)
		{
			try
			{
				// A layout of zero or one page is first reloaded from the device; if there is
				// still no page after the main page, nothing is moved and nothing is saved.
				if (mListIconPages == null  || mListIconPages.Count  <= 1)
				{
					LoadFromDevice();
				}

				if (mListIconPages == null || mListIconPages.Count  <= 1)
				{
					return;
				}

				// The target is index 1, the first page after the main page.
				IconPage firstPage = mListIconPages [1];
				
				// Keys are display identifiers and values are target positions. Keys are handled
				// in the dictionary's order, so an earlier insert can shift later positions, and a
				// position past the end appends.
				foreach (String strBundleIndentifer in dict.Keys)
				{
					IconBase iconBase = RemoveIconToOtherPage(strBundleIndentifer);
					
					// Icons not found on pages 1 onwards, including those on the main page, are
					// skipped without error.
					if (iconBase != null)
					{
						int intIndex = dict [strBundleIndentifer];
						if (intIndex >= firstPage.ListIcons.Count)
						{
							firstPage.ListIcons.Add(iconBase);
						}
						else
						{
							firstPage.ListIcons.Insert(intIndex, iconBase);
						}
					}
				}
				
				// The changed layout is pushed straight to the device, and any failure is logged
				// rather than thrown.
				SaveToDevice();
			
				} catch(Exception ex) {
					Common.LogException(ex.ToString(),"iPhoneIcon.SetIconToFirstPage");
				}
		}

		/// <summary>
		/// Removes the icon to other page.
		/// </summary>
		/// <returns>The removed icon, or <c>null</c> if it was not found.</returns>
		/// <param name="strBundleIndentifer">String bundle indentifer.</param>
		private IconBase RemoveIconToOtherPage(string strBundleIndentifer)
		{
			IconBase iconBase = null;
			// Searches pages from index 1, matching DisplayIdentifier among top-level icons and
			// inside folders, and removes the icon it finds. A folder left empty stays on its
			// page.
			for (int pageIndex = 1;pageIndex <= mListIconPages.Count  - 1;pageIndex++)
			{
				foreach (IconBase icon in mListIconPages[pageIndex].ListIcons)
				{
					if (icon is  IconItem)
					{
						if (((IconItem)icon).DisplayIdentifier  == strBundleIndentifer)
						{
							iconBase = icon;
							mListIconPages[pageIndex].ListIcons.Remove (icon);
							// A top-level match stops this page's scan at once, because ListIcons
							// was just changed; a match inside a folder ends only that folder's
							// scan.
							break;
						}
					}
					else if (icon is IconList)
					{
						foreach (IconBase item in ((IconList)icon).Items)
						{
							if (item is IconItem)
							{
								if (((IconItem)item).DisplayIdentifier  == strBundleIndentifer)
								{
									iconBase = item;
									((IconList)icon).Items.Remove((IconItem)item);
									break;
								}                        
							}
						}					
					}
				}
				// Pages after the one holding the first match are not searched.
				if (iconBase != null)
				{
					break;
				}
			}
			return iconBase;
		}
	}
}
