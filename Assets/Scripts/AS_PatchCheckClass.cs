/*
 * Checks whether downloaded asset bundles exist under the app's persistent data folder and pass
 * the patch list's per-entry comparison. Each category method builds a file path from an id and
 * returns false when the file is missing. Otherwise it asks the AS_PatchListClass singleton to
 * compare the entry. If that fails, it hashes the file with LoadMd5, hands the hash to the
 * matching Md5 method, and lets a second comparison decide. PatchExist runs these checks over
 * every table in the patch list and stops at the first failure.
 */
using UnityEngine;
using System.IO;

public class AS_PatchCheckClass
{
    #region Char
    /// <summary>
    /// The D4 format pads the id to at least four digits, so id 7 gives "Mon_0007_n.unity3d". It
    /// does not truncate, so 12345 gives "Mon_12345_n.unity3d".
    /// </summary>
    static public bool CharFullExist( int id )
    {
        string _fileName = Application.persistentDataPath + "/CharFull/" + string.Format( "Mon_{0:D4}_n.unity3d", id );

        if( !File.Exists( _fileName ) )
        {
            // A missing character file is routed through DefaultChar rather than returning false
            // directly. Its result is therefore whatever DefaultChar returns, which is currently
            // always false.
            return DefaultChar( id );
        }

        // The first comparison runs before any hashing, so an entry the patch list already accepts
        // costs no file read. The file is hashed only when this comparison fails.
        if( AS_PatchListClass.Instance.CompareCharFull( id ) == false )
        {
            // LoadMd5 reads and hashes the whole file. If the read throws, it returns
            // string.Empty, and that empty value is what gets recorded here.
            AS_PatchListClass.Instance.Md5CharFull( id, LoadMd5( _fileName ) );

            // This second comparison, made after the fresh hash has been recorded, is the one that
            // decides the result. If the Md5 call changes nothing that CompareCharFull looks at,
            // the answer stays false.
            if( AS_PatchListClass.Instance.CompareCharFull( id ) == false )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The path follows the same padding rule as the full-body check: id 45 gives
    /// "CutIn0045SpriteCollection.unity3d" in the CutIn folder.
    /// </summary>
    static public bool CharCutInExist( int id )
    {
        string _fileName = Application.persistentDataPath + "/CutIn/" + string.Format( "CutIn{0:D4}SpriteCollection.unity3d", id );

        if( !File.Exists( _fileName ) )
        {
            return DefaultChar( id );
        }

        // This uses the CutIn comparison and recording pair. Only a failed first comparison
        // triggers a disk hash.
        if( AS_PatchListClass.Instance.CompareCutIn( id ) == false )
        {
            AS_PatchListClass.Instance.Md5CharCutIn( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareCutIn( id ) == false )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The file comes from the CharBox folder and is compared against the CharBox entry, despite
    /// the method name. For example, id 3 gives "Box_Mon_0003.unity3d".
    /// </summary>
    static public bool CharIconExist( int id )
    {
        string _fileName = Application.persistentDataPath + "/CharBox/" + string.Format( "Box_Mon_{0:D4}.unity3d", id );

        if( !File.Exists( _fileName ) )
        {
            return DefaultChar( id );
        }

        if( AS_PatchListClass.Instance.CompareCharBox( id ) == false )
        {
            AS_PatchListClass.Instance.Md5CharBox( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareCharBox( id ) == false )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// This is the battle prefab bundle for a character: id 120 gives
    /// "BattleChar0120Prefab.unity3d". A missing file again falls back to DefaultChar.
    /// </summary>
    static public bool BattleCharExist( int id )
    {
        string _fileName = Application.persistentDataPath + "/BattleChar/" + string.Format( "BattleChar{0:D4}Prefab.unity3d", id );

        if( !File.Exists( _fileName ) )
        {
            return DefaultChar( id );
        }

        if( AS_PatchListClass.Instance.CompareBattleChar( id ) == false )
        {
            AS_PatchListClass.Instance.Md5BattleChar( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareBattleChar( id ) == false )
            {
                return false;
            }
        }

        return true;
    }
    #endregion

    #region GameData
    /// <summary>
    /// The string id is used verbatim as the file name, with ".unity3d" appended. Unlike the
    /// character checks, a missing file returns false directly, with no DefaultChar fallback.
    /// </summary>
    static public bool GameDataExist( string id )
    {
        string _fileName = Application.persistentDataPath + "/GameData/" + id + ".unity3d";

        if( !File.Exists( _fileName ) )
        {
            return false;
        }

        if( AS_PatchListClass.Instance.CompareGameData( id ) == false )
        {
            AS_PatchListClass.Instance.Md5GameData( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareGameData( id ) == false )
            {
                return false;
            }
        }

        return true;
    }
    #endregion

    #region Quest
    /// <summary>
    /// Here the int id is concatenated without padding, so 7 gives "QuestIcon_7.unity3d", not
    /// "QuestIcon_0007". A missing file fails immediately.
    /// </summary>
    static public bool QuestIconExist( int id )
    {
        string _fileName = Application.persistentDataPath + "/QuestIcon/QuestIcon_" + id + ".unity3d";

        if( !File.Exists( _fileName ) )
        {
            return false;
        }

        if( AS_PatchListClass.Instance.CompareQuestIcon( id ) == false )
        {
            AS_PatchListClass.Instance.Md5QuestIcon( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareQuestIcon( id ) == false )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The quest layer bundle is named directly by the string id. The check, hash and recheck order
    /// is the same as in the other methods.
    /// </summary>
    static public bool QuestLayerExist( string id )
    {
        string _fileName = Application.persistentDataPath + "/QuestLayer/" + id + ".unity3d";

        if( File.Exists(_fileName) == false )
        {
            return false;
        }

        if( AS_PatchListClass.Instance.CompareQuestLayer( id ) == false )
        {
            AS_PatchListClass.Instance.Md5QuestLayer( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareQuestLayer( id ) == false )
            {
                return false;
            }
        }

        return true;
    }
    #endregion

    #region BG
    /// <summary>
    /// The BGM check follows the shared pattern: missing file means false; otherwise compare, and
    /// on mismatch record the disk hash and compare again.
    /// </summary>
    static public bool BGMExist( string id )
    {
        string _fileName = Application.persistentDataPath + "/BGM/" + id + ".unity3d";

        if( File.Exists( _fileName ) == false )
        {
            return false;
        }

        if( AS_PatchListClass.Instance.CompareBGM( id ) == false )
        {
            AS_PatchListClass.Instance.Md5BGM( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareBGM( id ) == false )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The zone map bundle is resolved from the ZoneMap folder using the string id as the file
    /// name.
    /// </summary>
    static public bool ZoneMapExist( string id )
    {
        string _fileName = Application.persistentDataPath + "/ZoneMap/" + id + ".unity3d";

        if( File.Exists( _fileName ) == false )
        {
            return false;
        }

        if( AS_PatchListClass.Instance.CompareZoneMap( id ) == false )
        {
            AS_PatchListClass.Instance.Md5ZoneMap( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareZoneMap( id ) == false )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The battle background bundle is checked against the BattleBG entry with the same two-step
    /// comparison.
    /// </summary>
    static public bool BattleBGExist( string id )
    {
        string _fileName = Application.persistentDataPath + "/BattleBG/" + id + ".unity3d";

        if( File.Exists( _fileName ) == false )
        {
            return false;
        }

        if( AS_PatchListClass.Instance.CompareBattleBG( id ) == false )
        {
            AS_PatchListClass.Instance.Md5BattleBG( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareBattleBG( id ) == false )
            {
                return false;
            }
        }

        return true;
    }
    #endregion

    #region Event
    /// <summary>
    /// The event bundle is checked the same way. A missing file or a failed second comparison
    /// returns false.
    /// </summary>
    static public bool EventExist( string id )
    {
        string _fileName = Application.persistentDataPath + "/Event/" + id + ".unity3d";

        if( File.Exists( _fileName ) == false )
        {
            return false;
        }

        if( AS_PatchListClass.Instance.CompareEvent( id ) == false )
        {
            AS_PatchListClass.Instance.Md5Event( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareEvent( id ) == false )
            {
                return false;
            }
        }

        return true;
    }
    #endregion

    #region Other
    /// <summary>
    /// This covers bundles stored in the Other folder, keyed by their string id.
    /// </summary>
    static public bool OtherExist( string id )
    {
        string _fileName = Application.persistentDataPath + "/Other/" + id + ".unity3d";

        if( File.Exists( _fileName ) == false )
        {
            return false;
        }

        if( AS_PatchListClass.Instance.CompareOther( id ) == false )
        {
            AS_PatchListClass.Instance.Md5Other( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareOther( id ) == false )
            {
                return false;
            }
        }

        return true;
    }
    #endregion

    #region Voice
    /// <summary>
    /// Voice bundles are checked last in PatchExist's order, using the Voice comparison pair.
    /// </summary>
    static public bool VoiceExist( string id )
    {
        string _fileName = Application.persistentDataPath + "/Voice/" + id + ".unity3d";

        if( File.Exists( _fileName ) == false )
        {
            return false;
        }

        if( AS_PatchListClass.Instance.CompareVoice( id ) == false )
        {
            AS_PatchListClass.Instance.Md5Voice( id, LoadMd5( _fileName ) );

            if( AS_PatchListClass.Instance.CompareVoice( id ) == false )
            {
                return false;
            }
        }

        return true;
    }
    #endregion

    /// <summary>
    /// The id is ignored and the result is always false. As a result, every character check fails
    /// whenever its file is absent.
    /// </summary>
    static bool DefaultChar( int id )
    {

        return false;
    }

    /// <summary>
    /// The tables are walked in a fixed order: full character, cut-in, battle character, box, game
    /// data, quest icon, quest layer, BGM, zone map, battle background, event, other, voice. The
    /// method returns false at the first key that fails, so later tables are not touched. It
    /// returns true only when every key in every table passes. Empty tables pass trivially.
    /// </summary>
    static public bool PatchExist()
    {
        // Character tables are keyed by int ids, and each key is passed straight to the matching
        // check. The string-keyed tables below work the same way.
        foreach( var _tbl in AS_PatchListClass.Instance.CharTable )
        {
            if( CharFullExist( _tbl.Key ) == false )
            {
                return false;
            }
        }

        foreach( var _tbl in AS_PatchListClass.Instance.CharCutInTable )
        {
            if( CharCutInExist( _tbl.Key ) == false )
            {
                return false;
            }
        }

        foreach( var _tbl in AS_PatchListClass.Instance.BattleCharTable )
        {
            if( BattleCharExist( _tbl.Key ) == false )
            {
                return false;
            }
        }

        foreach( var _tbl in AS_PatchListClass.Instance.CharBoxTable )
        {
            if( CharIconExist( _tbl.Key ) == false )
            {
                return false;
            }
        }

        foreach( var _tbl in AS_PatchListClass.Instance.GameDataTable )
        {
            if( GameDataExist( _tbl.Key ) == false )
            {
                return false;
            }
        }

        foreach( var _tbl in AS_PatchListClass.Instance.QuestIconTable )
        {
            if( QuestIconExist( _tbl.Key ) == false )
            {
                return false;
            }
        }
        foreach( var _tbl in AS_PatchListClass.Instance.QuestLayerTable )
        {
            if( QuestLayerExist( _tbl.Key ) == false )
            {
                return false;
            }
        }

        foreach( var _tbl in AS_PatchListClass.Instance.BGMTable )
        {
            if( BGMExist( _tbl.Key ) == false )
            {
                return false;
            }
        }
        foreach( var _tbl in AS_PatchListClass.Instance.ZoneMapTable )
        {
            if( ZoneMapExist( _tbl.Key ) == false )
            {
                return false;
            }
        }
        foreach( var _tbl in AS_PatchListClass.Instance.BattleBGTable )
        {
            if( BattleBGExist( _tbl.Key ) == false )
            {
                return false;
            }
        }

        foreach( var _tbl in AS_PatchListClass.Instance.EventTable )
        {
            if( EventExist( _tbl.Key ) == false )
            {
                return false;
            }
        }

        foreach( var _tbl in AS_PatchListClass.Instance.OtherTable )
        {
            if( OtherExist( _tbl.Key ) == false )
            {
                return false;
            }
        }

        foreach( var _tbl in AS_PatchListClass.Instance.VoiceTable )
        {
            if( VoiceExist( _tbl.Key ) == false )
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The whole file is read into memory in one ReadBytes call, sized by the stream length. The
    /// bytes are passed to AS_Define.CalculateMD5.
    /// </summary>
    static string LoadMd5( string url )
    {
        try
        {
            string _fileName = url;
            FileStream _stream = new FileStream( _fileName, FileMode.Open );
            BinaryReader _reader = new BinaryReader( _stream );
            var _md5 = AS_Define.CalculateMD5( _reader.ReadBytes( ( int )_stream.Length ) );

            // The stream is closed and disposed only after hashing succeeds.
            _stream.Close();
            _stream.Dispose();

            return _md5;
        }

        catch ( System.Exception e )
        {
            // Any exception, such as a missing or locked file, is logged rather than thrown. The
            // caller receives string.Empty instead of a hash.
            AS_Log.Error( e.ToString() );
        }

        return string.Empty;
    }
}
