/*
 * Loads character face and preview textures from disk and keeps them in two in-memory caches:
 * faces keyed by race, gender and file name, previews keyed by the character guid string. Awake
 * sets the shared face folder path and loads the fallback face that lookups return when data is
 * null, loading is deferred, or no file matches. Face lookups go through FindFace and store
 * results under copies of a reused FaceCacheKey. Previews are read from a preview cache folder or
 * rendered by the GUI manager and written there. ClearCache empties both dictionaries.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

[Serializable]
public class FaceCache : MonoBehaviour
{
    public const int CHARFACEWIDTH = 185;
    public const int CHARFACEHEIGHT = 262;

    /// <summary>
    /// Set in Awake and prepended to every face path built here, so it must be assigned before any
    /// face lookup.
    /// </summary>
    public static string FACEDATAFOLDER;

    public Texture2D missingFace;

    private Dictionary<FaceCacheKey, Texture2D> charFaceCache = new Dictionary<FaceCacheKey, Texture2D>();

    private Dictionary<string, Texture2D> previewCache = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Scratch key reused for each face lookup to avoid allocating per call; since later calls
    /// overwrite its fields, it is never stored in the dictionary itself.
    /// </summary>
    private FaceCacheKey tempKey = new FaceCacheKey();

    #region MonoBehaviour implementation
    public void Awake()
    {
        FACEDATAFOLDER = Application.dataPath + "/Faces/";
        GetDefaultFace();
    }
    #endregion

    public Texture2D GetDefaultFace()
    {
        if (missingFace == null)
        {

            // LoadImage replaces the 1x1 size and contents with those of the decoded image.
            missingFace = new Texture2D(1, 1, TextureFormat.ARGB32, false, true);
            missingFace.LoadImage(File.ReadAllBytes(FACEDATAFOLDER + "missingFace.jpg"));

        }
        return missingFace;
    }

    /// <summary>
    /// Returns given character's face. If loadNow is true, tries to load face from disk. Otherwise returns missing face.
    /// </summary>
    /// <returns>The cached character face.</returns>
    /// <param name="charData">Char data.</param>
    public Texture2D GetCachedCharacterFace(CharacterData charData, bool loadNow = true)
    {
        if (charData == null)
        {
            return missingFace;
        }

        tempKey.race = charData.race;
        tempKey.gender = charData.gender;
        tempKey.fileName = charData.faceFileName;

        // Finds entries by value through FaceCacheKey's Equals and GetHashCode, so the scratch key
        // matches a stored copy with equal fields.
        if(charFaceCache.ContainsKey(tempKey))
        {
            return charFaceCache[tempKey];
        }
        if (loadNow)
        {
            Texture2D tex = FindFace(charData.race, charData.gender, charData.faceFileName );

            // FindFace returns the missingFace instance itself when nothing matches; that result
            // is not cached, so a later call tries the disk again.
            if (tex.Equals(missingFace))
            {
                return tex;
            }

            // Stores a copy, because the scratch key's fields change on the next call and would
            // alter a stored key's hash.
            charFaceCache.Add(new FaceCacheKey(tempKey), tex);
            return charFaceCache[tempKey];
        }
        return missingFace;
    }
    
    /// <summary>
    /// Returns CharacterData portrait from cache or loads it from filesystem.
    /// </summary>
    /// <returns>The cached character face.</returns>
    /// <param name="charData">Char data.</param>
    public Texture2D GetCachedPreview(CharacterData charData, bool loadNow = true)
    {
        if (charData == null)
        {
            return missingFace;
        }

        if (previewCache.ContainsKey(charData.guid.ToString()))
        {
            return previewCache[charData.guid.ToString()];
        }
        if (loadNow)
        {
            Texture2D cachedPreviewTex = null;

            // Path is the character data folder plus ".PreviewCache/<guid>.preview", the same file
            // CreateCachedPreview writes.
            string cacheFolderPath = CharacterData.GetCharDataFolder() + ".PreviewCache/" + charData.guid.ToString() + ".preview";
            FileInfo previewFile = new FileInfo(cacheFolderPath);

            // 1. load from cache folder
            if (previewFile.Exists)
            {
                try
                {
                    byte[] bytes = File.ReadAllBytes(cacheFolderPath);
                    cachedPreviewTex = new Texture2D(1, 1, TextureFormat.ARGB32, false, false);
                    cachedPreviewTex.LoadImage(bytes);
                    // If reading or adding throws, the error is logged and the texture built so
                    // far is returned; it stays null when the read itself failed.
                    previewCache.Add(charData.guid.ToString(), cachedPreviewTex);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            else // 2. create new preview
            {
                // CreateCachedPreview adds the new texture to previewCache itself.
                cachedPreviewTex = CreateCachedPreview(charData);
            }
            return cachedPreviewTex;
        }

        return missingFace;
    }

    public void ClearCachedPreview(CharacterData charData)
    {
        // Only the in-memory entry is dropped; the .preview file stays on disk and is reloaded by
        // the next GetCachedPreview call.
        if (previewCache.ContainsKey(charData.guid.ToString()))
        {
            previewCache.Remove(charData.guid.ToString());
        }
    }

    /// <summary>
    /// Adds preview image of given character data to character preview cache.
    /// </summary>
    /// <param name="charData">Char data.</param>
    public Texture2D CreateCachedPreview(CharacterData charData)
    {
        // Rendered at the fixed 185 by 262 face size.
        Texture2D newPreviewTex = GUIManager.GetInstance().GetUnitPreviewImage(charData, CHARFACEWIDTH, CHARFACEHEIGHT);

        // Dictionary.Add throws if this guid is already cached, so the entry must be absent, as
        // GetCachedPreview ensures before calling.
        previewCache.Add(charData.guid.ToString(), newPreviewTex);

        // Save preview to disk
        try
        {
            // Write errors are swallowed, leaving the preview only in memory until the cache is
            // cleared.
            File.WriteAllBytes(CharacterData.GetCharDataFolder() + ".PreviewCache/" + charData.guid.ToString() + ".preview", newPreviewTex.EncodeToPNG());
        }
        catch
        {
        }

        return newPreviewTex;
    }

    /// <summary>
    /// Reads face image with given file name from race and gender folder to texture 2D.
    /// </summary>
    public Texture2D FindFace(RaceID race, CharacterData.Gender gender, string fileName)
    {
        // Folder is FACEDATAFOLDER plus "<race>/<gender>", or just "<race>/" for Gender.Other.
        DirectoryInfo charFaceFolder = new DirectoryInfo(FACEDATAFOLDER + race + "/" + (gender == CharacterData.Gender.Other ? string.Empty : gender + string.Empty));
        if (charFaceFolder.Exists)
        {
            foreach (FileInfo fileInfo in charFaceFolder.GetFiles())
            {
                // The extension test is case-sensitive and the name must match exactly, so
                // fileName has to include its extension.
                if ((fileInfo.Name.EndsWith(".png") || fileInfo.Name.EndsWith(".jpg")) && fileInfo.Name.Equals(fileName))
                {
                    // The linear-color flag follows GUIManager.isEditingMap.
                    Texture2D face = new Texture2D(1, 1, TextureFormat.ARGB32, false, GUIManager.isEditingMap);
                    face.LoadImage(File.ReadAllBytes(fileInfo.FullName));
                    face.name = fileName;
                    return face;
                }
            }
        }

        return missingFace;
    }

    /// <summary>
    /// Returns all available faces based on character race and gender.
    /// </summary>
    /// <returns>The available faces.</returns>
    /// <param name="race">Race.</param>
    /// <param name="gender">Gender.</param>
    public Texture2D[] GetAvailableFaces(RaceID race, CharacterData.Gender gender)
    {
        List<Texture2D> faces = new List<Texture2D>();

        DirectoryInfo charFaceFolder = new DirectoryInfo(FACEDATAFOLDER + race + "/" + (gender == CharacterData.Gender.Other ? string.Empty : gender + string.Empty));
        if (charFaceFolder.Exists)
        {
            foreach (FileInfo fileInfo in charFaceFolder.GetFiles())
            {
                if (fileInfo.Name.EndsWith(".png") || fileInfo.Name.EndsWith(".jpg"))
                {
                    Texture2D face = new Texture2D(1, 1, TextureFormat.ARGB32, false, GUIManager.isEditingMap);
                    face.LoadImage(File.ReadAllBytes(fileInfo.FullName));
                    face.name = fileInfo.Name;
                    faces.Add(face);
                }
            }
        }
        Debug.Log("GetAvailableFaces: found " + faces.ToArray().Length + " faces");
        return faces.ToArray();
    }
    /// <summary>
    /// Returns all faces (from all secondary directories)
    /// </summary>
    /// <returns>The available faces.</returns>
    public Texture2D[] GetAllFaces()
    {
        List<Texture2D> faces = new List<Texture2D>();

        DirectoryInfo faceFolder = new DirectoryInfo(FACEDATAFOLDER);

        foreach (DirectoryInfo direc in faceFolder.GetDirectories())
        {
            // Skips the Templates and .Temp folders; the loops below read only files one and two
            // levels below the face folder.
            if (direc.Name == "Templates" || direc.Name == ".Temp")
                continue;
            foreach (FileInfo fileInfo in direc.GetFiles())
            {
                if (fileInfo.Name.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || fileInfo.Name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                {
                    Texture2D face = new Texture2D(1, 1, TextureFormat.ARGB32, false, GUIManager.isEditingMap);
                    face.LoadImage(File.ReadAllBytes(fileInfo.FullName));
                    // Name becomes the path relative to the face folder with forward slashes, for
                    // example FACEDATAFOLDER plus "A/B/c.png" gives "A/B/c.png".
                    face.name = fileInfo.FullName.Replace("\\", "/").Substring(FACEDATAFOLDER.Length);
                    faces.Add(face);
                }
            }
            foreach (DirectoryInfo direc2 in direc.GetDirectories())
            {
                foreach (FileInfo fileInfo in direc2.GetFiles())
                {
                    if (fileInfo.Name.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || fileInfo.Name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                    {
                        Texture2D face = new Texture2D(1, 1, TextureFormat.ARGB32, false, GUIManager.isEditingMap);
                        face.LoadImage(File.ReadAllBytes(fileInfo.FullName));
                        face.name = fileInfo.FullName.Replace("\\", "/").Substring(FACEDATAFOLDER.Length);
                        faces.Add(face);
                    }
                }
            }
        }
        Debug.Log("GetAvailableFaces: found " + faces.ToArray().Length + " faces");
        return faces.ToArray();
    }


    /// <summary>
    /// Only drops the dictionary references; preview files on disk and the fallback face are kept.
    /// </summary>
    public void ClearCache()
    {
        previewCache.Clear();
        charFaceCache.Clear();
    }
}

public class FaceCacheKey
{
    public RaceID race;
    public CharacterData.Gender gender;
    public string fileName;

    public FaceCacheKey()
    {
    }

    public FaceCacheKey(FaceCacheKey key)
    {
        race = key.race;
        gender = key.gender;
        fileName = key.fileName;
    }

    public override bool Equals(object obj)
    {
        // Compares by race, gender and file name, so separately built keys with equal fields count
        // as the same entry.
        FaceCacheKey key = (FaceCacheKey)obj;
        return ((key.race == race) && (key.gender == gender) && (key.fileName == fileName));
    }

    public override int GetHashCode()
    {
        // Combines the three fields; a null fileName is left out, which stays consistent with
        // Equals since two null names compare equal.
        int hash = 13;
        hash = (hash * 7) + race.GetHashCode();
        hash = (hash * 11) + gender.GetHashCode();
        if (fileName != null)
        {
            hash = (hash * 7) + fileName.GetHashCode();
        }
        return hash;
    }
}
