/*
 * Reads the device's "MobileNotes" sync domain into a sorted list of Note objects and pushes
 * added, modified or deleted notes back. Load opens a mobile sync session, reads the "Notes"
 * entity, closes the session and rebuilds _notes from the first reply element. Changes checks new
 * notes against loaded ones by content and lets a callback choose to cover, skip or cancel. It
 * then sends the rest through a fixed sequence of protocol calls, where SerializeToDictionary
 * builds the payload and SendChanges applies the key map in the reply. Afterwards it updates
 * _notes locally to match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using quameVik.DL;
using quameVik.Device;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    public class iPhoneNote : iPhoneBase
    {
        /// <summary>
        /// Created empty by the constructor, filled by Load, and later extended or trimmed by
        /// Changes without re-reading the device.
        /// </summary>
        List<Note> _notes = null;
        #region Properties
        public List<Note> Notes
        {
            get { return _notes; }
            set { _notes = value; }
        }
        #endregion

        public override string DomainName
        {
            get { return "MobileNotes"; }
        }

        /// <summary>
        /// Passed with DomainName to ReadFromiDevice, so only the "Notes" entity is read.
        /// </summary>
        public override List<object> EntityNames
        {
            get
            {
                List<object> entityNames = new List<object>();
                entityNames.Add("Notes");
                return entityNames;
            }
        }

        #region Construction
        public iPhoneNote(iPhoneDevice device)
        {
            _notes = new List<Note>();
            mDevice = device;
        }

        #endregion

        public override bool CheckOpeniCloud()
        {
            return CheckOpeniCloud("Notes");
        }

        public bool Load()
        {
            bool result = false;
            try
            {
                // The session is closed on both the invalid-reply path and the success path before
                // any parsing happens.
                mDevice.StartMobileSync(100);

                object[] objReply = ReadFromiDevice(DomainName, EntityNames);
                // The first element must be a dictionary mapping each note key to its field
                // dictionary; otherwise Load returns false and leaves _notes as it was.
                if (objReply == null || objReply.Length < 2 || objReply[0] == null || !(objReply[0] is Dictionary<object, object>))
                {
                    mDevice.CloseMobileSync();
                    return result;
                }

                mDevice.CloseMobileSync();

                // Cleared only after a usable reply arrives, so a failed read keeps the previous
                // list.
                _notes.Clear();

                // blnAdd is false, so loaded notes keep the ChangeType the Note constructor gave
                // them.
                SerializeNote(objReply[0], false);
                result = true;
            }
            catch( Exception exc ){
                Debug.Print(exc.Message);
                Common.LogException(exc.ToString(), "Notes");
            }

            return result;
        }

        void SerializeNote(object dictObject, bool blnAdd)
        {
            try
            {
                AddNotesChild(dictObject, blnAdd);
                _notes.Sort(new NoteComparer());
            }
            catch (Exception exc)
            {
                Debug.Print(exc.Message);
                Common.LogException(exc.ToString(), "Notes");
            }
        }

        /// <summary>
        /// Field names are compared lower-cased, so "DateCreated" and "datecreated" both match, and
        /// unknown fields are ignored. If a value has an unexpected type, the empty catch ends the
        /// whole loop: notes already added stay, and the note being built is dropped.
        /// </summary>
        void AddNotesChild(object dictObject, bool blnAdd)
        {
            try
            {
                Dictionary<object, object> tempDict = null;
                foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)dictObject)
                {
                    tempDict = (Dictionary<object, object>)pair.Value;

                    Note tempNote = new Note();
                    if (blnAdd)
                    {
                        tempNote.ChangeType = ChangeType.Add;
                    }

                    // The outer dictionary key becomes the note's identity, which SendChanges may
                    // later replace.
                    tempNote.Key = pair.Key.ToString();
                    foreach (KeyValuePair<object, object> tempPair in tempDict)
                    {
                        switch (tempPair.Key.ToString().ToLower())
                        {
                            case "author":
                                tempNote.Author = tempPair.Value.ToString();
                                break;

                            case "content":
                                tempNote.Content = tempPair.Value.ToString();
                                break;

                            case "contenttype":
                                tempNote.ContentType = iPhoneHelper.ContentTypeFromString(tempPair.Value.ToString());
                                Debug.Print(tempPair.Value.ToString());
                                break;

                            case "datecreated":
                                // The raw value must already be a DateTime; it is converted to PC
                                // time before storage.
                                tempNote.DateCreated = (DateTime)tempPair.Value;
                                tempNote.DateCreated = iPhoneHelper.ConvertTimeToPc(tempNote.DateCreated);
                                break;

                            case "datemodified":
                                tempNote.DateModified = (DateTime)tempPair.Value;
                                tempNote.DateModified = iPhoneHelper.ConvertTimeToPc(tempNote.DateModified);
                                break;


                            case "subject":
                                tempNote.Subject = tempPair.Value.ToString();
                                break;
                        }
                    }

                    _notes.Add(tempNote);
                }
            }
            catch (Exception) { }
        }
     
        /// <summary>
        /// Returns a dictionary keyed by note key. A deletion maps the key to itself with no field
        /// dictionary. An add, modify or backup maps the key to a field dictionary. Notes with any
        /// other ChangeType are left out. Two notes with the same key make Dictionary.Add throw.
        /// </summary>
        object SerializeToDictionary(List<Note> listNote, bool blnBackup)
        {
            Dictionary<object, object> topLevelDict = new Dictionary<object, object>();

            foreach (Note item in listNote)
            {
                Dictionary<object, object> childLevelDict = new Dictionary<object, object>();
                childLevelDict.Add("___EntityName___", "Notes");

                ChangeType operation = item.ChangeType;
                //主动备份或数据恢复时自动生成新的Unique ID
                if (blnBackup)
                {
                    operation = ChangeType.Backup;
                    item.KeyBackup = iPhoneHelper.NewGuidString();
                }

                switch (operation)
                {
                    case ChangeType.Del:
                        topLevelDict.Add(item.Key, item.Key);
                        break;

                    case ChangeType.Add:
                    case ChangeType.Mod:
                    case ChangeType.Backup:
                        // A note with empty content or empty subject is left out of the payload
                        // entirely.
                        if (item.Content.Length == 0 || item.Subject.Length == 0)
                        {
                            break;
                        }

                        // Missing dates and author are written back into the Note itself, so the
                        // caller's objects keep these defaults after serialization.
                        if (item.DateCreated == DateTime.MinValue)
                        {
                            item.DateCreated = DateTime.Now;
                        }

                        if (item.DateModified == DateTime.MinValue)
                        {
                            item.DateModified = DateTime.Now;
                        }

                        if (item.Author.Length == 0)
                        {
                            item.Author = "PCSuite";
                        }

                        childLevelDict.Add("author", item.Author);
                        childLevelDict.Add("content", item.Content);
                        childLevelDict.Add("DateCreated", iPhoneHelper.ConvertTimeToPhone(item.DateCreated));
                        childLevelDict.Add("DateModified", iPhoneHelper.ConvertTimeToPhone(item.DateModified));
                        childLevelDict.Add("subject", item.Subject);

                        if (blnBackup)
                        {
                            topLevelDict.Add(item.KeyBackup, childLevelDict);
                        }
                        else
                        {
                            topLevelDict.Add(item.Key, childLevelDict);
                        }

                        break;
                }
            }
            return topLevelDict;
        }

        /// <summary>
        /// Sends the serialized changes and reads one reply. When the reply is a three-element
        /// array whose third item is a dictionary, each entry is read as old key to new key. The
        /// first note in source with the old key is renamed; for example, an entry "a1" to "17"
        /// changes the Key of the note "a1" to "17". Returns the raw reply, or null if sending
        /// failed.
        /// </summary>
        object SendChanges(int socket, List<Note> source)
        {
            object objInstruction = null;
            object data = SerializeToDictionary(source, false);
            object objProcessAssets = CreateMessage(data, ItemType.Main);

            if (mDevice.send_message_managed(socket, objProcessAssets))
            {
                objInstruction = (object)mDevice.receive_message(socket);
                if (objInstruction != null)
                {
                    if (((Array)objInstruction).Length == 3)
                    {
                        if(( (Array)objInstruction).GetValue(2) != null && ((Array)objInstruction).GetValue(2) is Dictionary<object, object> )
                        {
                            Dictionary<object, object> dicMap = ((Array)objInstruction).GetValue(2) as Dictionary<object, object>;
                            foreach (KeyValuePair<object, object> item in dicMap)
                            {
                                foreach (Note note in source)
                                {
                                    if (note.Key == item.Key.ToString())
                                    {
                                        
                                        note.Key = item.Value.ToString();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return objInstruction;
        }

        /// <summary>
        /// Wraps a single note in a list with no conflict callback, so any duplicate found is
        /// skipped.
        /// </summary>
        public bool Changes( Note item )
        {
            List<Note> listNote = new List<Note>();
            listNote.Add(item);

            return Changes(listNote, null); 
        }

        public bool Changes(List<Note> listNote)
        {

            return Changes(listNote, null);
        }

        public bool Changes(Note item, SyncConflictEventHandler exitCallBack)
        {
            List<Note> listNote = new List<Note>();
            listNote.Add(item);

            return Changes(listNote, exitCallBack);
        }

        /// <summary>
        /// One exitArgs is reused for every note. Once UnPrompt is true, the callback is no longer
        /// called, and the SelectType left from the previous choice applies to each later
        /// duplicate. Without a callback, SelectType stays Skip.
        /// </summary>
        public bool Changes(List<Note> listNote, SyncConflictEventHandler exitCallBack)
        {
            SyncConflictEventArgs exitArgs = new SyncConflictEventArgs();
            List<Note> coverNotes = new List<Note>();
            List<Note> skipNotes = new List<Note>();
            foreach (Note note1 in listNote)
            {
                if (note1.ChangeType == ChangeType.Add)//如果添加一个备忘录，则通过内容(比较费时，和是否区分大小写)确定是否存在同名的备忘录
                {
                    Note findExitNote = null;
                    foreach (Note note2 in _notes)
                    {
                        // Matching uses ordinal, case-sensitive string equality on Content and
                        // ignores loaded notes that are themselves pending additions.
                        if (note2.ChangeType != ChangeType.Add && note2.Content == note1.Content)
                        {
                            findExitNote = note2;
                            break;
                        }
                    }

                    if (findExitNote != null)//存在同名文件
                    {
                        if (!exitArgs.UnPrompt)//如果不是指定了UnPrompt，则处理用户的选择
                        {
                            exitArgs.SelectType = SelectType.Skip;
                            exitArgs.SrcData = findExitNote;
                            exitArgs.DesData = note1;
                            if (exitCallBack!= null)
                            {
                                exitCallBack(exitArgs);
                            }
                        }


                        switch (exitArgs.SelectType)
                        {
                            case SelectType.Cover:
                                // Covering keeps the new note and queues the existing one for
                                // deletion in the same send.
                                coverNotes.Add(findExitNote);
                                break;
                            case SelectType.Skip:
                                skipNotes.Add(note1);
                                break;
                            case SelectType.Cancel:
                                // Cancelling returns before any device work, and no list or
                                // ChangeType has been changed yet.
                                return false;
                        }

                    }

                }

                // Pumps pending Windows Forms messages so the UI stays responsive while a long
                // list is compared.
                Application.DoEvents();
            }


            foreach (Note skipNote in skipNotes)
            {
                // Removes from the caller's own list, so the caller sees skipped notes disappear.
                listNote.Remove(skipNote);
            }

            foreach (Note coverNote in coverNotes)
            {
                coverNote.ChangeType = ChangeType.Del;
                if (listNote.Contains(coverNote) == false)
                {
                    listNote.Add(coverNote);
                }
            }

            // If every note was skipped, the method returns true without opening a connection.
            if (listNote.Count == 0)
            {
                return true;
            }


            // Records whether this call opened the session, so only a session opened here is
            // closed at the end.
            bool blnConnect = false;
            if( mDevice.NSocket <= 0 ){
                blnConnect = true;
                mDevice.StartMobileSync(100);
            }

            if (mDevice.NSocket <= 0)
            {
                return false;
            }

            int socket = mDevice.NSocket;
            // The protocol steps are issued in this order around SendChanges; their return values
            // are not inspected here.
            mDevice.NPSendReady(socket, DomainName);
            mDevice.NPReceiveMessage(socket, DomainName);
            mDevice.NPSyncRequest(socket, DomainName);
            
            mDevice.NPGetRequest(socket, DomainName);
            SendChanges(socket, listNote);
            mDevice.NPFinished(socket, DomainName);

            List<Note> addNotes = new List<Note>();
            List<Note> modNotes = new List<Note>();
            List<Note> delNotes = new List<Note>();

            // _notes is updated from the sent list rather than by reloading. Deletions are
            // removed, modifications and additions are reset to None, and additions are appended
            // once. Added notes already carry any keys renamed by SendChanges.
            foreach (Note item in listNote)
            {
                switch (item.ChangeType)
                {
                    case ChangeType.Add:
                        addNotes.Add(item);
                        break;
                    case ChangeType.Mod:
                        modNotes.Add(item);
                        break;
                    case ChangeType.Del:
                        delNotes.Add(item);
                        break;
                }
            }

            foreach (Note item in delNotes)
            {
                _notes.Remove(item);
            }


            foreach (Note item in modNotes)
            {
                item.ChangeType = ChangeType.None;
            }


            foreach (Note item in addNotes)
            {
                item.ChangeType = ChangeType.None;
                if (_notes.Contains(item) == false)
                {
                    _notes.Add(item);
                }
            }


            if (blnConnect)
            {
                mDevice.CloseMobileSync();
            }
            
            return true;
        }

    }



    /// <summary>
    /// Holds one note's fields. Constructor defaults act as "not set" markers that
    /// SerializeToDictionary replaces before sending.
    /// </summary>
    public class Note : BackupItem
    {

        #region Properties

        private string _author;

        private string _content;

        private string _contentFormat;

        private ContentType _contentType;

        private DateTime _dateCreated;

        private DateTime _dateModified;

        private string _subject;

        #endregion

        #region Property
        public string Author
        {
            get { return _author; }
            set { _author = value; }
        }

        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }

        /// <summary>
        /// Falls back to Content when no separate format string has been set, including the empty
        /// string the constructor assigns.
        /// </summary>
        public string ContentFormat
        {
            get
            {
                if (string.IsNullOrEmpty(_contentFormat))
                {
                    return _content;
                }
                return _contentFormat;
            }
            set { _contentFormat = value; }
        }

        public ContentType ContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }

        public DateTime DateCreated
        {
            get { return _dateCreated; }
            set { _dateCreated = value; }
        }

        public DateTime DateModified
        {
            get { return _dateModified; }
            set { _dateModified = value; }
        }

        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        #endregion

        /// <summary>
        /// Dates start at DateTime.MinValue and Author starts empty. SerializeToDictionary replaces
        /// them with DateTime.Now and "PCSuite". ContentType starts as TextPlain unless
        /// AddNotesChild finds a "contenttype" field.
        /// </summary>
        public Note() : base()
        {
            _author = string.Empty;
            _content = string.Empty;
            _contentFormat = string.Empty;
            _contentType = ContentType.TextPlain;
            _dateCreated = DateTime.MinValue;
            _dateModified = DateTime.MinValue;
            _subject = string.Empty;
        }
    }
}
