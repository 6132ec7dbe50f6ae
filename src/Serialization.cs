/*
 * Converts character, map, campaign and save records to and from a compact binary form, and writes
 * them to or reads them from files or Unity resources. Each public writer runs a private Serialize
 * overload into a MemoryStream. It then writes fixed header bytes and the uncompressed length,
 * followed by the payload: deflated for characters, maps and campaigns, stored as is for saves.
 * Each loader checks the header, inflates or copies up to the stated length into a fresh buffer,
 * and passes a BinaryReader over that buffer to the matching DeSerialize overload. Each top-level
 * record starts with its format version. Readers reject versions above the current constant and
 * use lower versions to skip fields that older files lack, so every Serialize and DeSerialize pair
 * must list fields in exactly the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Steamworks;

using UnityEngine;

using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

/// <summary>
/// All members are static. Apart from the format-version constants and header byte arrays, the
/// class holds no state, and each call works only on the streams and objects passed to it.
/// </summary>
public static class Serialization {

    /// <summary>
    /// Throws InvalidDataException unless byteCount is between zero and the number of bytes left
    /// after the current position. Callers pass either a byte total or an element count, so for
    /// counts this is a coarse upper bound. For example, a corrupt count of 2,000,000 with 300
    /// bytes left fails here, before a List is preallocated with that capacity. It relies on a base
    /// stream with a known Length, which the MemoryStream-backed readers here provide.
    /// </summary>
    static void CheckRemaining(BinaryReader inputStream, long byteCount) {
        Stream stream = inputStream.BaseStream;
        if (byteCount < 0 || byteCount > stream.Length - stream.Position) {
            throw new InvalidDataException("Unexpected end of data");
        }
    }

    /// <summary>
    /// Reads a four-byte list count and runs it through CheckRemaining. A negative count, or one
    /// larger than the remaining byte total, throws instead of reaching a List constructor or a
    /// loop bound. Counts are measured against bytes rather than elements, so a count that passes
    /// can still lead to an end-of-stream error later.
    /// </summary>
    static int ReadCount(BinaryReader inputStream) {
        int count = inputStream.ReadInt32();
        CheckRemaining(inputStream, count);
        return count;
    }

    /// <summary>
    /// Pulls up to length decompressed bytes from the inflater in chunks of at most 4096. For
    /// example, a length of 10,000 arrives as reads of 4096, 4096 and 1808. If the inflater reports
    /// no data before the total is reached, the loop stops and the shorter array is returned, and
    /// the BinaryReader that parses it later hits end of stream. A length of zero returns an empty
    /// array without reading.
    /// </summary>
    static byte[] ReadInflatedData(InflaterInputStream inflaterStream, int length) {
        // The writers store an array length in this slot, which is never negative, so a negative
        // value means the prefix is not a real length and parsing stops here.
        if (length < 0) {
            throw new InvalidDataException("Invalid data length");
        }
        using (MemoryStream output = new MemoryStream()) {
            byte[] buffer = new byte[4096];
            int remaining = length;
            while (remaining > 0) {
                // Math.Min keeps each request within what is still owed, so the output never grows
                // past the stated length even if more compressed data follows.
                int read = inflaterStream.Read(buffer, 0, Math.Min(buffer.Length, remaining));
                if (read <= 0) {
                    break;
                }
                // Only the bytes actually returned by this read are appended. A short read of,
                // say, 1000 bytes adds 1000 and leaves 3096 of the buffer unused.
                output.Write(buffer, 0, read);
                remaining -= read;
            }
            return output.ToArray();
        }
    }

    #region Character file format

    /// <summary>
    /// Written first into every character record. DeSerialize(CharacterData) accepts this value or
    /// any lower one. Version 2 added the experience and kill-reward ints, and version 3 added the
    /// two ammo references and switched item amounts from ints to floats.
    /// </summary>
    const int CHARDATA_FORMAT_VERSION = 3;

    /// <summary>
    /// Eight-byte marker placed before the length prefix of a character file and compared byte for
    /// byte on load.
    /// </summary>
    static byte[] CHARDATA_HEADER = new byte[] { 67, 72, 65, 82, 68, 65, 84, 65 };  // "CHARDATA"

    /// <summary>
    /// Writes the file as the header bytes, the uncompressed payload length as a four-byte int, and
    /// then the deflated payload. Any exception is logged through Debug and swallowed, so the
    /// caller gets no indication that saving failed.
    /// </summary>
    public static void SerializeCharDataToFile(CharacterData data, string filePath){
        try {
            // The record is first written in full to memory because its length has to be known and
            // written ahead of the compressed bytes.
            using (MemoryStream uncompressedStream = new MemoryStream()){
                using (BinaryWriter outputStream = new BinaryWriter(uncompressedStream, System.Text.Encoding.UTF8)) {
                    Serialize(data, outputStream);
                    byte[] uncompressedData = uncompressedStream.ToArray();
                    using (MemoryStream compressedStream = new MemoryStream()) {
                        using(BinaryWriter finalOutput = new BinaryWriter(compressedStream, System.Text.Encoding.UTF8)) {
                            // The header writer and the deflater share compressedStream. The
                            // header and length go through the BinaryWriter before any compressed
                            // byte, so they stay uncompressed at the front of the file where the
                            // loader reads them directly.
                            using (DeflaterOutputStream compressedDataStream = new DeflaterOutputStream(compressedStream)){
                                finalOutput.Write(CHARDATA_HEADER, 0, 8);
                                // This int is the uncompressed size. The loader passes it to
                                // ReadInflatedData as the number of bytes to expect.
                                finalOutput.Write(uncompressedData.Length);
                                compressedDataStream.Write(uncompressedData, 0, uncompressedData.Length);
                                // Flushing and closing the deflater completes the compressed
                                // stream so its final block reaches compressedStream before the
                                // bytes are written to disk.
                                compressedDataStream.Flush();
                                compressedDataStream.Close();
                                // GetBuffer returns the stream's whole backing array, which can be
                                // longer than the bytes written. The loader inflates only up to
                                // the stated uncompressed length, so anything after the deflate
                                // data is not read.
                                File.WriteAllBytes(filePath, compressedStream.GetBuffer());
                            }
                        }
                    }
                }
            }
        } catch (Exception e){
            Debug.LogError("Could not save character "+filePath);
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Returns null for any failure, without logging: a missing file, a wrong header, an
    /// unsupported version or truncated data. Callers must treat null as "could not load".
    /// </summary>
    public static CharacterData DeSerializeCharDataFromFile(string filePath){
        try {
            byte[] fileData = File.ReadAllBytes(filePath);
            using (MemoryStream memoryStream = new MemoryStream(fileData)){
                using (BinaryReader inputReader = new BinaryReader(memoryStream, System.Text.Encoding.UTF8)) {
                    // The reader and the inflater wrap the same MemoryStream. The header and
                    // length are read through the BinaryReader first, which moves the stream
                    // position past them, so the inflater starts at the first compressed byte.
                    using (InflaterInputStream inflaterStream = new InflaterInputStream(memoryStream)) {
                                                
                        byte[] header = inputReader.ReadBytes(8);
                        // The check also fails when the file is shorter than the header, because
                        // ReadBytes then returns fewer than eight bytes.
                        if (!header.SequenceEqual(CHARDATA_HEADER)){
                            throw new InvalidDataException("Wrong header");
                        }

                        // The stated length only bounds the inflation. It is not checked against
                        // the file size, because the payload on disk is compressed and is normally
                        // shorter.
                        int uncompressedDataLength = inputReader.ReadInt32();
                        fileData = ReadInflatedData(inflaterStream, uncompressedDataLength);
                    }                    
                }
            }

            // The decompressed payload replaces fileData, and a second reader parses it from
            // position zero. The version number is therefore the first thing DeSerialize sees,
            // never the header.
            MemoryStream finalMemoryStream = new MemoryStream(fileData);
            BinaryReader finalInputReader = new BinaryReader(finalMemoryStream, System.Text.Encoding.UTF8);
            CharacterData data;
            DeSerialize(finalInputReader, out data);

            return data;
        } catch (Exception){
            return null;
        }
    }

    /// <summary>
    /// Writes the fields in exactly the order DeSerialize(CharacterData) reads them. A new field
    /// must go in at the same position in both and be gated on a raised CHARDATA_FORMAT_VERSION.
    /// Strings are written in BinaryWriter's length-prefixed UTF-8 form. Null strings are replaced
    /// by empty ones because BinaryWriter.Write(string) throws on null, so a null name loads back
    /// as an empty string.
    /// </summary>
    static void Serialize(CharacterData data, BinaryWriter outputStream){
        outputStream.Write(CHARDATA_FORMAT_VERSION);

        outputStream.Write(data.guid != null ? data.guid : string.Empty);
        outputStream.Write(data.name != null ? data.name : string.Empty);
        outputStream.Write(data.faceFileName != null ? data.faceFileName : string.Empty);
        // Enums are stored as their four-byte integer values, so renumbering race or gender
        // members changes what existing files load as.
        outputStream.Write((int)data.race);
        outputStream.Write((int)data.gender);
        // A boolean takes one byte here and is read back with ReadBoolean.
        outputStream.Write(data.customCharacter);

        // These three ints were added in character version 2 and are always written. Readers of
        // version 1 data skip them.
        outputStream.Write(data.gainedExperience);
        outputStream.Write(data.killReward_XP);
        outputStream.Write(data.killReward_Cash);

        // Decorations
        Serialize(data.skinColor, outputStream);
        Serialize(data.hairColor, outputStream);
        // Each color takes twelve bytes, written by the ColorWrapper overload.
        Serialize(data.playerColor, outputStream);

        // Perks
        outputStream.Write(data.perks.Count);
        // Perks are written as a count followed by one int per perk ID, in list order. The reader
        // rebuilds the list in the same order.
        for (int p = 0; p < data.perks.Count; p++) {
            outputStream.Write((int)data.perks[p]);
        }

        // Stats
        outputStream.Write(data.spentStatPoints.meleeSpeed);
        // Together with meleeSpeed above, twenty-one stat values follow with no count or tags. The
        // reader fetches each with ReadSingle in this same order, so every one must stay a
        // four-byte float and keep its place.
        outputStream.Write(data.spentStatPoints.meleeAccuracy);
        outputStream.Write(data.spentStatPoints.lightWeaponSpeed);
        outputStream.Write(data.spentStatPoints.lightWeaponAccuracy);
        outputStream.Write(data.spentStatPoints.heavyWeaponSpeed);
        outputStream.Write(data.spentStatPoints.heavyWeaponAccuracy);
        outputStream.Write(data.spentStatPoints.bonusDamage);
        outputStream.Write(data.spentStatPoints.maxHP);
        outputStream.Write(data.spentStatPoints.regenHPRate);
        outputStream.Write(data.spentStatPoints.dodgeChance);
        outputStream.Write(data.spentStatPoints.kineticResistance);
        outputStream.Write(data.spentStatPoints.explosionResistance);
        outputStream.Write(data.spentStatPoints.fireResistance);
        outputStream.Write(data.spentStatPoints.energyResistance);
        outputStream.Write(data.spentStatPoints.movementSpeed);
        outputStream.Write(data.spentStatPoints.carryWeight);
        outputStream.Write(data.spentStatPoints.stealth);
        outputStream.Write(data.spentStatPoints.detection);
        outputStream.Write(data.spentStatPoints.trapsSkill);
        outputStream.Write(data.spentStatPoints.medicineSkill);
        outputStream.Write(data.spentStatPoints.mechanicsSkill);

        // Decorations
        outputStream.Write(data.decorations.Count);
        // Decoration entries are strings. A null entry is written as empty and therefore loads as
        // an empty string rather than null.
        for (int d = 0; d < data.decorations.Count; d++) {
            outputStream.Write(data.decorations[d] != null ? data.decorations[d] : string.Empty);
        }

        // Hand, ammo and armor references are written even when null, because Serialize(ItemRef)
        // writes id 0 and amount 0 for a missing reference. A version 3 reader expects all five
        // here. Older records lacked the ammo pair.
        Serialize(data.hand1Ref, outputStream);
        Serialize(data.hand2Ref, outputStream);
        Serialize(data.hand1AmmoRef, outputStream);
        Serialize(data.hand2AmmoRef, outputStream);
        Serialize(data.armorRef, outputStream);
        // Inventory items are a count plus one eight-byte id-and-amount pair per entry. Null
        // entries are included, so the count matches the number of pairs that follow.
        outputStream.Write(data.itemRefs.Count);
        for (int i = 0; i < data.itemRefs.Count; i++) {
            Serialize(data.itemRefs[i], outputStream);
        }
    }

    /// <summary>
    /// Builds a CharacterData from a record written by Serialize(CharacterData) under any version
    /// up to the current one. Fields absent from older versions keep whatever the CharacterData
    /// constructor set. The same reader serves map character definitions, the campaign player and
    /// roster, and save-file squads. Each of those records carries its own character version,
    /// independent of the enclosing file's version.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, out CharacterData result_data){
        result_data = null;

        int format_version = inputStream.ReadInt32();
        // Only newer versions are refused. Any lower version is parsed, and the gates below decide
        // which fields it contains.
        if (format_version > CHARDATA_FORMAT_VERSION){
            throw new InvalidDataException("Version unsupported");
        }

        CharacterData data = new CharacterData();
        data.guid = inputStream.ReadString();
        data.name = inputStream.ReadString();
        data.faceFileName = inputStream.ReadString();
        data.race = (RaceID)inputStream.ReadInt32();
        data.gender = (CharacterData.Gender)inputStream.ReadInt32();
        data.customCharacter = inputStream.ReadBoolean();

        // Version 1 records have no experience or kill-reward ints, so these three fields stay at
        // their defaults.
        if (format_version >= 2) {
            data.gainedExperience = inputStream.ReadInt32();
            data.killReward_XP = inputStream.ReadInt32();
            data.killReward_Cash = inputStream.ReadInt32();
        }

        // Decorations
        DeSerialize(inputStream, out data.skinColor);
        DeSerialize(inputStream, out data.hairColor);
        DeSerialize(inputStream, out data.playerColor);

        // Perks
        int numPerks = ReadCount(inputStream);
        data.perks = new List<PerkID>(numPerks);
        for (int p = 0; p < numPerks; p++) {
            data.perks.Add((PerkID)inputStream.ReadInt32());
        }

        // Stats
        data.spentStatPoints.meleeSpeed = inputStream.ReadSingle();
        data.spentStatPoints.meleeAccuracy = inputStream.ReadSingle();
        data.spentStatPoints.lightWeaponSpeed = inputStream.ReadSingle();
        data.spentStatPoints.lightWeaponAccuracy = inputStream.ReadSingle();
        data.spentStatPoints.heavyWeaponSpeed = inputStream.ReadSingle();
        data.spentStatPoints.heavyWeaponAccuracy = inputStream.ReadSingle();
        data.spentStatPoints.bonusDamage = inputStream.ReadSingle();
        data.spentStatPoints.maxHP = inputStream.ReadSingle();
        data.spentStatPoints.regenHPRate = inputStream.ReadSingle();
        data.spentStatPoints.dodgeChance = inputStream.ReadSingle();
        data.spentStatPoints.kineticResistance = inputStream.ReadSingle();
        data.spentStatPoints.explosionResistance = inputStream.ReadSingle();
        data.spentStatPoints.fireResistance = inputStream.ReadSingle();
        data.spentStatPoints.energyResistance = inputStream.ReadSingle();
        data.spentStatPoints.movementSpeed = inputStream.ReadSingle();
        data.spentStatPoints.carryWeight = inputStream.ReadSingle();
        data.spentStatPoints.stealth = inputStream.ReadSingle();
        data.spentStatPoints.detection = inputStream.ReadSingle();
        data.spentStatPoints.trapsSkill = inputStream.ReadSingle();
        data.spentStatPoints.medicineSkill = inputStream.ReadSingle();
        data.spentStatPoints.mechanicsSkill = inputStream.ReadSingle();

        // Decorations
        int numDecorations = ReadCount(inputStream);
        data.decorations = new List<string>(numDecorations);
        for (int d = 0; d < numDecorations; d++) {
            data.decorations.Add(inputStream.ReadString());
        }

        // The boolean argument is true for versions 1 and 2, which stored item amounts as ints,
        // and false for version 3, which stores floats. Both take four bytes, so only the meaning
        // of those bytes changes, not the position of later fields.
        DeSerialize(inputStream, format_version < 3, out data.hand1Ref);
        DeSerialize(inputStream, format_version < 3, out data.hand2Ref);
        // Ammo references exist only from version 3. Older characters load with these two fields
        // left as the constructor set them.
        if (format_version >= 3) {
            DeSerialize(inputStream, format_version < 3, out data.hand1AmmoRef);
            DeSerialize(inputStream, format_version < 3, out data.hand2AmmoRef);
        }
        DeSerialize(inputStream, format_version < 3, out data.armorRef);
        // The stored count includes entries that will be dropped below, so it is an upper bound on
        // the final list size.
        int numItems = ReadCount(inputStream);
        data.itemRefs = new List<ItemRef>(numItems);
        for (int i = 0; i < numItems; i++) {
            ItemRef ref_item = null;
            DeSerialize(inputStream, format_version < 3, out ref_item);
            // A reference with id ASSET_ID_NONE comes back from DeSerialize(ItemRef) as null and
            // is dropped. The loaded list can therefore be shorter than the stored count, and
            // entries shift down to fill the gaps.
            if (ref_item != null && ref_item.itemID != AssetDB.ASSET_ID_NONE) {
                data.itemRefs.Add(ref_item);
            }
        }

        result_data = data;
    }

    /// <summary>
    /// Stores a color as red, green and blue floats only, twelve bytes in all. No alpha value is
    /// written.
    /// </summary>
    static void Serialize (ColorWrapper data, BinaryWriter outputStream){
        outputStream.Write(data.r);
        outputStream.Write(data.g);
        outputStream.Write(data.b);
    }

    static void DeSerialize(BinaryReader inputStream, out ColorWrapper result_data){
        // The wrapper is built from Color.black and its three channels are then overwritten. Any
        // alpha comes from that construction, not from the file.
        result_data = new ColorWrapper(Color.black);
        result_data.r = inputStream.ReadSingle();
        result_data.g = inputStream.ReadSingle();
        result_data.b = inputStream.ReadSingle();
    }

    #endregion

    #region Map file format
    
    /// <summary>
    /// Current map record version, stamped by Serialize(MapData). The map reader and its nested
    /// readers gate fields on every version from 3 to 18. A map saved at an older version therefore
    /// loads with the later fields defaulted and is written back at this version.
    /// </summary>
    const int MAPDATA_FORMAT_VERSION = 18;

    /// <summary>
    /// Seven marker bytes, one fewer than the other formats' headers. The map writer and both map
    /// loaders therefore pass 7 to Write and ReadBytes.
    /// </summary>
    static byte[] MAPDATA_HEADER = new byte[] { 77, 65, 80, 68, 65, 84, 65 };  // "MAPDATA"

    /// <summary>
    /// Produces the same layout as the character writer: header, four-byte uncompressed length,
    /// deflated payload. Exceptions here are not caught and reach the caller.
    /// </summary>
    public static void SerializeMapDataToFile(MapData data, string filePath) {
        using (MemoryStream uncompressedStream = new MemoryStream()){
            using (BinaryWriter outputStream = new BinaryWriter(uncompressedStream, System.Text.Encoding.UTF8)) {
                // Serialize(MapData) also refreshes data.serializedPreviewImage from data.image,
                // so saving a map changes that field on the object passed in.
                Serialize(data, outputStream);
                byte[] uncompressedData = uncompressedStream.ToArray();
                using (MemoryStream compressedStream = new MemoryStream()) {
                    using(BinaryWriter finalOutput = new BinaryWriter(compressedStream, System.Text.Encoding.UTF8)) {
                        using (DeflaterOutputStream compressedDataStream = new DeflaterOutputStream(compressedStream)){
                            // The byte count 7 matches MAPDATA_HEADER's length. A longer header
                            // would need this and both ReadBytes calls changed together.
                            finalOutput.Write(MAPDATA_HEADER, 0, 7);
                            finalOutput.Write(uncompressedData.Length);
                            compressedDataStream.Write(uncompressedData, 0, uncompressedData.Length);
                            compressedDataStream.Flush();
                            compressedDataStream.Close();

                            byte[] compressedData = compressedStream.ToArray();
                            // ToArray returns exactly the bytes written, without the unused tail
                            // of the stream's internal array, so no trimming is needed.
                            int nonZeroLength = compressedData.Length;
                            // The block copy below copies all nonZeroLength bytes into the new
                            // array.
                            byte[] trimmedCompressedData = new byte[nonZeroLength];
                            Buffer.BlockCopy(compressedData, 0, trimmedCompressedData, 0, nonZeroLength);

                            File.WriteAllBytes(filePath, trimmedCompressedData);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads a map file with the same header, length and inflate steps as the character loader,
    /// then parses it with DeSerialize(MapData). On any failure it logs, shows the error message
    /// through GUIManager and rethrows. Callers see the exception rather than a null result.
    /// </summary>
    public static MapData DeSerializeMapDataFromFile(string filePath) {
        try {
            byte[] fileData = File.ReadAllBytes(filePath);
            using (MemoryStream memoryStream = new MemoryStream(fileData)){
                using (BinaryReader inputReader = new BinaryReader(memoryStream, System.Text.Encoding.UTF8)) {
                    using (InflaterInputStream inflaterStream = new InflaterInputStream(memoryStream)) {
                                                
                        // Seven bytes, matching the shorter map header.
                        byte[] header = inputReader.ReadBytes(7);
                        if (!header.SequenceEqual(MAPDATA_HEADER)){
                            throw new InvalidDataException("Invalid header");
                        }

                        int uncompressedDataLength = inputReader.ReadInt32();
                        // The inflated buffer replaces the raw file bytes, so the parser below
                        // reads only the uncompressed payload.
                        fileData = ReadInflatedData(inflaterStream, uncompressedDataLength);
                    }                    
                }
            }

            MemoryStream finalMemoryStream = new MemoryStream(fileData);
            BinaryReader finalInputReader = new BinaryReader(finalMemoryStream, System.Text.Encoding.UTF8);
            MapData data;
            DeSerialize(finalInputReader, out data);

            return data;
        } catch (Exception e){
            string errorMsg = "Could not load map file"+filePath;
            Debug.LogError(errorMsg);
            Debug.LogException(e);
            GUIManager.GetInstance().ShowMessage("Could not load map:\n"+e.Message);
            throw e;
        }
    }

    /// <summary>
    /// Same steps as DeSerializeMapDataFromFile, but the bytes come from a Unity TextAsset loaded
    /// by resource path. If no asset exists at that path, or the asset is not a TextAsset, ta is
    /// null and reading ta.bytes throws, which takes the same log, message and rethrow path.
    /// </summary>
    public static MapData DeSerializeMapDataFromResources(string filePath) {
        try {
            TextAsset ta = Resources.Load(filePath) as TextAsset;
            
            byte[] fileData = ta.bytes;
            using (MemoryStream memoryStream = new MemoryStream(fileData)){
                using (BinaryReader inputReader = new BinaryReader(memoryStream, System.Text.Encoding.UTF8)) {
                    using (InflaterInputStream inflaterStream = new InflaterInputStream(memoryStream)) {
                                                
                        byte[] header = inputReader.ReadBytes(7);
                        if (!header.SequenceEqual(MAPDATA_HEADER)){
                            throw new InvalidDataException("Invalid header");
                        }

                        int uncompressedDataLength = inputReader.ReadInt32();
                        fileData = ReadInflatedData(inflaterStream, uncompressedDataLength);
                    }                    
                }
            }

            MemoryStream finalMemoryStream = new MemoryStream(fileData);
            BinaryReader finalInputReader = new BinaryReader(finalMemoryStream, System.Text.Encoding.UTF8);
            MapData data;
            DeSerialize(finalInputReader, out data);

            return data;
        } catch (Exception e){
            string errorMsg = "Could not load map file"+filePath;
            Debug.LogError(errorMsg);
            Debug.LogException(e);
            GUIManager.GetInstance().ShowMessage("Could not load map:\n"+e.Message);
            throw e;
        }
    }

    /// <summary>
    /// Stamps the current version and writes every version-gated field. This order is the contract
    /// DeSerialize(MapData) follows: nested blocks for teams, settings, characters, AI behaviors,
    /// wave systems and objectives, then the preview image, map layers, dialogues, transmissions
    /// and briefing strings.
    /// </summary>
    static void Serialize(MapData data, BinaryWriter outputStream) {
        outputStream.Write(MAPDATA_FORMAT_VERSION);

        // The reader takes these two values with ReadUInt64, eight unsigned bytes each.
        outputStream.Write(data.publishedFileID);
        outputStream.Write(data.author);

        outputStream.Write(data.name != null ? data.name : string.Empty);
        outputStream.Write(data.description != null ? data.description : string.Empty);

        outputStream.Write(data.mapTips != null ? data.mapTips : string.Empty);
        // The difficulty enum is stored as its integer value.
        outputStream.Write((int)data.difficulty);
        
        // Sizes are written in X, Z, Y order, and the reader assigns them in that same order.
        outputStream.Write(data.SizeX);
        outputStream.Write(data.SizeZ);
        outputStream.Write(data.SizeY);
        outputStream.Write(data.recommendedPlayersMin);
        outputStream.Write(data.recommendedPlayersMax);
        outputStream.Write((int)data.supportedGameStyle);
        // Each team is written in full by the TeamData overload. The reader sets each team's index
        // from its position in this list.
        outputStream.Write(data.teams.Count);
        for (int t = 0; t < data.teams.Count; t++) {
            Serialize(data.teams[t], outputStream);
        }

        // Recommended server settings. The game style is not part of this block: the reader copies
        // it from supportedGameStyle. The reader also replaces the stored late-join value with ON.
        Serialize(data.recommendedSettings, outputStream);

        // Character definitions are complete character records, each starting with its own
        // character format version.
        outputStream.Write(data.characterDefinitions.Count);
        for (int c = 0; c < data.characterDefinitions.Count; c++) {
            Serialize(data.characterDefinitions[c], outputStream);
        }
        // This zero is read back as the item-definition count.
        outputStream.Write(0);
            
        outputStream.Write(data.definedAIBehaviors.Count);
        // AI behavior holders are written before wave systems. The wave entities refer to them by
        // name, through AIBehaviorName, not by position.
        for (int a = 0; a < data.definedAIBehaviors.Count; a++){
            Serialize(data.definedAIBehaviors[a], outputStream);
        }

        outputStream.Write(data.wavesystems.Count);
        // Wave systems follow in list order. The reader restores them in the same order.
        for (int w = 0; w < data.wavesystems.Count; w++) {
            Serialize(data.wavesystems[w], outputStream);
        }

        outputStream.Write(data.objectives.Count);
        // Map objectives use the shared Objective layout, which the map reader gates on map
        // versions.
        for (int o = 0; o < data.objectives.Count; o++) {
            Serialize(data.objectives[o], outputStream);
        }

            // Texture Data
            if (data.image != null) {
                // When a texture is present, its PNG encoding, passed through
                // CompressionHelper.Compress, replaces the cached string. Without a texture, the
                // previously cached string, if any, is written unchanged.
                data.serializedPreviewImage = CompressionHelper.Compress(data.image.EncodeToPNG());
            }
            // An empty string marks a map with no preview. The reader creates a texture only for a
            // non-empty string.
            outputStream.Write(data.serializedPreviewImage != null ? data.serializedPreviewImage : string.Empty);

            // Map Layers
            Serialize(data.tilesAndEntities, outputStream);
            // Terrain follows the tile and entity layer. The reader expects it right after that
            // block, apart from one legacy string in versions below 5.
            Serialize(data.terrainData, outputStream);

            // Dialogues
            outputStream.Write(data.dialogues.Count);
            // Dialogues are written unconditionally. Only readers at version 7 or later expect
            // them.
            for (int i = 0; i < data.dialogues.Count; i++) {
                Serialize(data.dialogues[i], outputStream);
            }

            // Transmissions
            outputStream.Write(data.transmissions.Count);
            for (int i = 0; i < data.transmissions.Count; i++) {
                // Each transmission is an id plus its pages.
                Serialize(data.transmissions[i], outputStream);
            }

            // New Briefer Info
            outputStream.Write(data.brieferPersonName != null ? data.brieferPersonName : string.Empty);
            // The three briefing strings close the record. With the null guards, a missing briefer
            // loads as empty strings.
            outputStream.Write(data.brieferPersonFace != null ? data.brieferPersonFace : string.Empty);
            outputStream.Write(data.briefingText != null ? data.briefingText : string.Empty);
    }

    /// <summary>
    /// Reads a map record of any version up to MAPDATA_FORMAT_VERSION and passes format_version
    /// down to the nested readers, which gate their own fields on it. Character definitions are the
    /// exception: each carries its own character version. Any unexpected end of data or bad count
    /// throws, and the file loaders turn that into a logged message and a rethrow.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, out MapData result_data) {
        result_data = null;

        int format_version = inputStream.ReadInt32();
        // Only maps newer than this build are refused, with both version numbers in the message.
        if (format_version > MAPDATA_FORMAT_VERSION){
            throw new InvalidDataException("Unsupported format version!\nFile version: "+format_version+", supported max version: "+MAPDATA_FORMAT_VERSION);
        }
        MapData data = new MapData();

        // The published file id and author are read as unsigned 64-bit values.
        data.publishedFileID = inputStream.ReadUInt64();
        data.author = inputStream.ReadUInt64();

        data.name = inputStream.ReadString();
        data.description = inputStream.ReadString();

        data.mapTips = inputStream.ReadString();
        data.difficulty = (MapDifficulty)inputStream.ReadInt32();
        
        data.SizeX = inputStream.ReadInt32();
        data.SizeZ = inputStream.ReadInt32();
        data.SizeY = inputStream.ReadInt32();
        data.recommendedPlayersMin = inputStream.ReadInt32();
        data.recommendedPlayersMax = inputStream.ReadInt32();
        data.supportedGameStyle = (GameStyleID)inputStream.ReadInt32();
        // Versions before 5 store an extra boolean here. It is read only to move past it.
        if (format_version < 5) {
            bool oldCompsFormat = inputStream.ReadBoolean(); // Legacy, no longer used
        }
        // The team count goes through ReadCount before it sizes the list.
        int numTeams = ReadCount(inputStream);
        data.teams = new List<TeamData>(numTeams);            
        for (int t = 0; t < numTeams; t++) {
            TeamData team = null;
            DeSerialize(inputStream, format_version, out team);
            if (team != null) {
                // teamIndex is the team's position in the file. DeSerialize(TeamData) returns a
                // team on every successful read, so the indices run from 0 to numTeams - 1 with no
                // gaps.
                team.teamIndex = t;
                data.teams.Add(team);
            }
        }

        // The stored settings are read first and then partly overridden below, so those overrides
        // win over whatever the file holds.
        DeSerialize(inputStream, format_version, out data.recommendedSettings);
        // The game style comes from the map's supported style, because the settings block does not
        // store one.
        data.recommendedSettings.gameStyle = data.supportedGameStyle;
        // Late join is set to ON after loading regardless of the stored value.
        data.recommendedSettings.lateJoinAllowed = ServerConfig.LateJoinSetting.ON;
        // Version 3 added instantDeath to the stored settings. For older maps it is derived from
        // the game style: Cooperative and SoloMission maps get false, and every other style gets
        // true.
        if (format_version < 3) {
            if (data.supportedGameStyle == GameStyleID.Cooperative || data.supportedGameStyle == GameStyleID.SoloMission) {
                data.recommendedSettings.instantDeath = false;
            } else {
                data.recommendedSettings.instantDeath = true;
            }
        }

        // Each definition is a full character record. A definition with a bad version throws and
        // aborts the whole map load.
        int numCharacterDefinitions = ReadCount(inputStream);
        data.characterDefinitions = new List<CharacterData>(numCharacterDefinitions);
        for (int c = 0; c < numCharacterDefinitions; c++) {
            CharacterData characterData = null;
            DeSerialize(inputStream, out characterData);
            if (characterData != null) {
                data.characterDefinitions.Add(characterData);
            }
        }

        int numItemDefinitions = ReadCount(inputStream);
        data.itemDefinitions = new List<ItemData>(numItemDefinitions);
        for (int i = 0; i < numItemDefinitions; i++) {
            ItemData itemData = null;
            DeSerialize(inputStream, format_version, out itemData);
            if (itemData != null) {
                data.itemDefinitions.Add(itemData);
            }
        }
        
        // AI behavior holders are read before wave systems, matching the write order.
        int numberOfDefinedAIBehaviors = ReadCount(inputStream);
        data.definedAIBehaviors = new List<AIBehaviorHolder>(numberOfDefinedAIBehaviors);
        for (int a = 0; a < numberOfDefinedAIBehaviors; a++) {
            AIBehaviorHolder behavior = null;
            DeSerialize(inputStream, format_version, out behavior);
            if (behavior != null) {
                data.definedAIBehaviors.Add(behavior);
            }
        }

        // Wave systems receive format_version so their waves can skip the tag filter in versions
        // before 6.
        int numWaveSystems = ReadCount(inputStream);
        data.wavesystems = new List<WaveSystem>(numWaveSystems);
        for (int w = 0; w < numWaveSystems; w++) {
            WaveSystem waveSystem = null;
            DeSerialize(inputStream, format_version, out waveSystem);
            if (waveSystem != null) {
                data.wavesystems.Add(waveSystem);
            }
        }

        // Objectives are read with the map-version gates 9, 17 and 18 for their optional flags.
        int numObjectives = ReadCount(inputStream);
        data.objectives = new List<Objective>(numObjectives);
        for (int o = 0; o < numObjectives; o++) {
            Objective curObjective = null;
            DeSerialize(inputStream, format_version, out curObjective);
            if (curObjective != null) {
                data.objectives.Add(curObjective);
            }
        }

            // Minimap
            data.serializedPreviewImage = inputStream.ReadString();
            // The texture starts at 4 by 4, and LoadImage resizes it to the decoded PNG. The last
            // constructor argument, the linear flag, follows GUIManager.isEditingMap. With an
            // empty string, data.image is not assigned here.
            if (data.serializedPreviewImage.Length > 0) {
                data.image = new Texture2D(4, 4, TextureFormat.RGB24, false, GUIManager.isEditingMap);
                data.image.LoadImage(CompressionHelper.Decompress(data.serializedPreviewImage));
            }

            // Map Layers
            DeSerialize(inputStream, format_version, out data.tilesAndEntities);
            // Versions before 5 store a patrol string between the tile layer and the terrain. It
            // is read only to move past it.
            if (format_version < 5) {
                string legacyPatrolMap = inputStream.ReadString();
            }
            // Terrain is read from the bytes that follow, with its sizes checked against the
            // remaining data before the arrays are allocated.
            DeSerialize(inputStream, format_version, out data.terrainData);    

            // Dialogues
            if (format_version >= 7) {
                // Dialogues exist from version 7. For older maps the dialogues field is not
                // assigned here.
                int numDialogues = ReadCount(inputStream);
                data.dialogues = new List<Dialogue>(numDialogues);
                for (int i = 0; i < numDialogues; i++) {
                    Dialogue dialogue;
                    DeSerialize(inputStream, format_version, out dialogue);
                    if (dialogue != null) {
                        data.dialogues.Add(dialogue);
                    }
                }
            }

            // Transmissions
            if (format_version >= 12) {
                // Transmissions exist from version 12, although they are stored before the
                // briefing strings.
                int numTransmissions = ReadCount(inputStream);
                data.transmissions = new List<RadioTransmission>(numTransmissions);
                for (int i = 0; i < numTransmissions; i++) {
                    RadioTransmission tx;
                    DeSerialize(inputStream, format_version, out tx);
                    if (tx != null) {
                        data.transmissions.Add(tx);
                    }
                }
            }

            // Brief data
            if (format_version >= 8) {
                // The briefing strings start at version 8. A version 8 to 11 file therefore has
                // the dialogue block followed directly by these three strings, with no
                // transmission block in between.
                data.brieferPersonName = inputStream.ReadString();
                data.brieferPersonFace = inputStream.ReadString();
                data.briefingText = inputStream.ReadString();
            }

        result_data = data;
    }

    #region Team Data Serialization

    /// <summary>
    /// Writes the team name, the relation array as a count plus ints, the player limit, each role
    /// as a name and limit, and then two flags. The relation count is the array's own length, and
    /// the reader sizes the array from that stored count.
    /// </summary>
    static void Serialize(TeamData data, BinaryWriter outputStream) {
        outputStream.Write(data.teamName != null ? data.teamName : string.Empty);
        outputStream.Write(data.teamRelations.Length);
        for (int i = 0; i < data.teamRelations.Length; i++) {
            outputStream.Write(data.teamRelations[i]);
        }
        outputStream.Write(data.playerLimit);
        outputStream.Write(data.roles.Count);
        for (int i = 0; i < data.roles.Count; i++) {
            // A role is just a name and a limit. Null role names are written as empty strings.
            outputStream.Write(data.roles[i].roleName != null ? data.roles[i].roleName : string.Empty);
            outputStream.Write(data.roles[i].playerLimit);
        }
        outputStream.Write(data.roleRequired);
        outputStream.Write(data.addAIWhenEmpty);
    }

    /// <summary>
    /// Produces a TeamData on every successful read. A short stream throws from the BinaryReader or
    /// from ReadCount instead.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, int format_version, out TeamData result_data) {
        result_data = null;

        TeamData data = new TeamData();
        data.teamName = inputStream.ReadString();
        // The relation count is checked against the bytes left, then used to size the int array
        // read below.
        int relationCount = ReadCount(inputStream);
        data.teamRelations = new int[relationCount];
        for (int i = 0; i < relationCount; i++) {
            data.teamRelations[i] = inputStream.ReadInt32();
        }
        data.playerLimit = inputStream.ReadInt32();
        int roleCount = ReadCount(inputStream);
        data.roles = new List<Role>(roleCount);
        for (int i = 0; i < roleCount; i++) {
            Role role = new Role();
            role.roleName = inputStream.ReadString();
            role.playerLimit = inputStream.ReadInt32();
            data.roles.Add(role);
        }

        // The two flags are read last, in the order the writer stores them.
        data.roleRequired = inputStream.ReadBoolean();
        data.addAIWhenEmpty = inputStream.ReadBoolean();

        result_data = data;
    }

    #endregion

    #region Suggsetd Server Settings Serialization

    /// <summary>
    /// The reader takes numberOfRounds, timeLimit and fragLimit as two-byte Int16 values and the
    /// other numbers as four-byte ints. Those three fields must stay two bytes wide for the
    /// following fields to line up.
    /// </summary>
    static void Serialize(ServerConfig data, BinaryWriter outputStream) {
        outputStream.Write(data.hourOfDay);
        outputStream.Write(data.friendlyFirePercent);
        outputStream.Write(data.hostileFirePercent);
        // The XP setting is stored as its enum integer.
        outputStream.Write((int)(data.enableXP));
        outputStream.Write(data.squadSize);
        outputStream.Write(data.numberOfRounds);
        outputStream.Write(data.respawnTimer);
        outputStream.Write(data.timeLimit);
        outputStream.Write(data.fragLimit);
        // Late join is written here but replaced with ON by the map reader, so the stored value
        // does not reach the loaded map.
        outputStream.Write((int)data.lateJoinAllowed);
        outputStream.Write(data.competitiveObservers);
        outputStream.Write(data.spectatorsEnabled);
        outputStream.Write(data.freeForAllMode);
        // instantDeath and weather are always written, but readers take them only from versions 3
        // and 16 respectively.
        outputStream.Write(data.instantDeath);
        outputStream.Write((int)data.weather);
    }

    /// <summary>
    /// Reads the recommended settings. The fields added in versions 3 and 16 keep the ServerConfig
    /// constructor values when the map is older.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, int format_version, out ServerConfig result_data) {
        result_data = null;

        ServerConfig data = new ServerConfig();
        data.hourOfDay = inputStream.ReadInt32();
        data.friendlyFirePercent = inputStream.ReadInt32(); 
        data.hostileFirePercent = inputStream.ReadInt32();
        data.enableXP = (ServerConfig.XPSetting)inputStream.ReadInt32();
        data.squadSize = inputStream.ReadInt32();
        // Two-byte read, matching the short written for this field.
        data.numberOfRounds = inputStream.ReadInt16();
        data.respawnTimer = inputStream.ReadInt32();
        data.timeLimit = inputStream.ReadInt16();
        data.fragLimit = inputStream.ReadInt16();
        data.lateJoinAllowed = (ServerConfig.LateJoinSetting)inputStream.ReadInt32();
        data.competitiveObservers = inputStream.ReadBoolean();
        data.spectatorsEnabled = inputStream.ReadBoolean();
        data.freeForAllMode = inputStream.ReadBoolean();
        if (format_version >= 3) {
            data.instantDeath = inputStream.ReadBoolean();
        }
        if (format_version >= 16) {
            data.weather = (WeatherEffects)inputStream.ReadInt32();
        }

        result_data = data;
    }

    #endregion

    #region Item Data Serialization

    static void Serialize(ItemData data, BinaryWriter outputStream) {
        
    }

    static void DeSerialize(BinaryReader inputStream, int format_version, out ItemData result_data) {
        result_data = null;

        ItemData data = new ItemData();

        result_data = data;
    }

    #endregion

    #region AI Behavior Holder Serialization

    /// <summary>
    /// Each behavior is written as ID, team, role and target name. Only Patrol behaviors add the
    /// loop mode and the route. patrolWaitTimes is indexed by route position, so it must hold at
    /// least as many entries as patrolRoute.
    /// </summary>
    static void Serialize(AIBehaviorHolder data, BinaryWriter outputStream) {
        outputStream.Write(data.name != null ? data.name : string.Empty);
        outputStream.Write(data.behaviors.Count);
        for (int b = 0; b < data.behaviors.Count; b++) {
            outputStream.Write((int)data.behaviors[b].ID);
            outputStream.Write(data.behaviors[b].team);
            outputStream.Write(data.behaviors[b].role);
            outputStream.Write(data.behaviors[b].targetName != null ? data.behaviors[b].targetName : string.Empty);
            // The reader applies the same Patrol test, so the extra route data appears only after
            // Patrol IDs.
            if (data.behaviors[b].ID == AIBehaviorID.Patrol) {
                outputStream.Write((int)(data.behaviors[b].patrol_Loop));
                outputStream.Write(data.behaviors[b].patrolRoute.Count);
                for (int p = 0; p < data.behaviors[b].patrolRoute.Count; p++) {
                    outputStream.Write(data.behaviors[b].patrolRoute[p] != null ? data.behaviors[b].patrolRoute[p] : string.Empty);
                    outputStream.Write(data.behaviors[b].patrolWaitTimes[p]);
                }
            }
        }
    }

    /// <summary>
    /// Builds the holder and its behavior list. Each behavior is added to the list before its
    /// fields are read.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, int format_version, out AIBehaviorHolder result_data) {
        result_data = null;

        AIBehaviorHolder data = new AIBehaviorHolder();
        data.name = inputStream.ReadString();
        int behaviorCount = ReadCount(inputStream);
        data.behaviors = new List<AIBehaviorRef>(behaviorCount);
        for (int b = 0; b < behaviorCount; b++) {
            AIBehaviorRef ref_behavior = new AIBehaviorRef();
            data.behaviors.Add(ref_behavior);
            ref_behavior.ID = (AIBehaviorID)inputStream.ReadInt32();
            ref_behavior.team = inputStream.ReadInt32();
            ref_behavior.role = inputStream.ReadInt32();
            ref_behavior.targetName = inputStream.ReadString();
            // Patrol data is stored only from version 6. In older maps the Patrol fields were
            // never written, so the reader must skip them even when the ID is Patrol. Otherwise it
            // would consume bytes belonging to the next behavior.
            if (format_version >= 6 && ref_behavior.ID == AIBehaviorID.Patrol) {
                ref_behavior.patrol_Loop = (PatrolLoopMode)inputStream.ReadInt32();
                int count = ReadCount(inputStream);
                ref_behavior.patrolRoute = new List<string>(count);
                ref_behavior.patrolWaitTimes = new List<float>();
                for (int p = 0; p < count; p++) {
                    ref_behavior.patrolRoute.Add(inputStream.ReadString());
                    // Wait times exist from version 11. Older routes get 0 for each point, which
                    // keeps both lists the same length. A version 10 route of three points, for
                    // example, loads with waits 0, 0 and 0.
                    if (format_version >= 11) {
                        ref_behavior.patrolWaitTimes.Add(inputStream.ReadSingle());
                    } else {
                        ref_behavior.patrolWaitTimes.Add(0);
                    }
                }
            }
        }

        result_data = data;
    }

    #endregion

    #region WaveSystem Serialization

    /// <summary>
    /// Writes the system header fields, then each wave's timing and spawn options, then the wave's
    /// entity list. Each entity is written as id, count, extra-per-player factor and behavior name.
    /// </summary>
    static void Serialize(WaveSystem data, BinaryWriter outputStream) {
        outputStream.Write(data.name != null ? data.name : string.Empty);
        outputStream.Write(data.team);
        outputStream.Write(data.role);
        outputStream.Write(data.autoStart);
        outputStream.Write(data.displayTimer);
        outputStream.Write(data.waves.Count);
        for (int w = 0; w < data.waves.Count; w++) {
            Wave wave = data.waves[w];
            outputStream.Write(wave.delayBeforeWave);
            outputStream.Write(wave.spawnRate);
            outputStream.Write(wave.burstCount);
            outputStream.Write(wave.useSingleSpawnForBurst);
            outputStream.Write(wave.spawnTagNameFilter != null ? wave.spawnTagNameFilter : string.Empty);
            outputStream.Write(wave.waitForAllSpawnedUnitsToDie);
            // The entity count prefixes the entity entries, and the reader checks it with
            // ReadCount.
            outputStream.Write(wave.entities.Count);    
            for (int e = 0; e < wave.entities.Count; e++) {
                WaveEntityRef entity = wave.entities[e];
                outputStream.Write(entity.entityID != null ? entity.entityID : string.Empty);
                outputStream.Write(entity.count);
                outputStream.Write(entity.extraPerPlayer);
                outputStream.Write(entity.AIBehaviorName != null ? entity.AIBehaviorName : string.Empty);
            }
        }
    }

    /// <summary>
    /// Rebuilds the wave system in write order. Each wave is added to the list before its fields
    /// are filled, so data.waves[w] and wave are the same object below.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, int format_version, out WaveSystem result_data) {
        result_data = null;

        WaveSystem data = new WaveSystem();
        data.name = inputStream.ReadString();
        data.team = inputStream.ReadInt32();
        data.role = inputStream.ReadInt32();
        data.autoStart = inputStream.ReadBoolean();
        data.displayTimer = inputStream.ReadBoolean();
        int waveCount =ReadCount(inputStream);
        data.waves = new List<Wave>(waveCount);
        for (int w = 0; w < waveCount; w++) {
            Wave wave = new Wave();
            data.waves.Add(wave);
            wave.delayBeforeWave = inputStream.ReadInt32();
            wave.spawnRate = inputStream.ReadSingle();
            wave.burstCount = inputStream.ReadInt32();
            wave.useSingleSpawnForBurst = inputStream.ReadBoolean();
            // The spawn tag filter exists from version 6. Earlier waves keep the Wave constructor
            // value.
            if (format_version >= 6) {
                wave.spawnTagNameFilter = inputStream.ReadString();
            }
            wave.waitForAllSpawnedUnitsToDie = inputStream.ReadBoolean();
            int entityCount = ReadCount(inputStream);
            data.waves[w].entities = new List<WaveEntityRef>(entityCount);
            for (int e = 0; e < entityCount; e++) {
                WaveEntityRef entity = new WaveEntityRef();
                data.waves[w].entities.Add(entity);
                entity.entityID = inputStream.ReadString();
                entity.count = inputStream.ReadInt32();
                entity.extraPerPlayer = inputStream.ReadSingle();
                entity.AIBehaviorName = inputStream.ReadString();
            }            
        }        

        result_data = data;
    }

    #endregion

    #region Objectives Serialization

    /// <summary>
    /// The same layout serves map objectives and campaign global objectives. The two readers differ
    /// only in the version numbers that gate the optional booleans.
    /// </summary>
    static void Serialize(Objective data, BinaryWriter outputStream) {
        outputStream.Write(data.objectiveID != null ? data.objectiveID : string.Empty);
        outputStream.Write(data.objectiveDescription != null ? data.objectiveDescription : string.Empty);
        // The objective state is stored as its enum integer.
        outputStream.Write((int)data.state);
        outputStream.Write(data.team);
        outputStream.Write(data.targetPosition != null ? data.targetPosition : string.Empty);
        outputStream.Write(data.targetZone != null ? data.targetZone : string.Empty);
        outputStream.Write(data.targetEntityTagName != null ? data.targetEntityTagName : string.Empty);
        outputStream.Write(data.hiddenObjective);
        outputStream.Write(data.moveCameraAtStart);
        outputStream.Write(data.camTransitDuration);
        outputStream.Write(data.alwaysShowInMiddle);
        outputStream.Write(data.alwaysShowInCorner);
        outputStream.Write(data.showObjectiveMarker);
        outputStream.Write(data.markerText != null ? data.markerText : string.Empty);
        outputStream.Write(data.markAliveOnly);
    }

    /// <summary>
    /// Map objectives: hiddenObjective is read from version 9, alwaysShowInCorner from 17 and
    /// markAliveOnly from 18.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, int format_version, out Objective result_data) {
        result_data = null;

        Objective data = new Objective();
        data.objectiveID = inputStream.ReadString();
        data.objectiveDescription = inputStream.ReadString();
        data.state = (ObjectiveState)inputStream.ReadInt32();
        data.team = inputStream.ReadInt32();
        data.targetPosition = inputStream.ReadString();
        data.targetZone = inputStream.ReadString(); 
        data.targetEntityTagName = inputStream.ReadString();
        if (format_version >= 9) {
            data.hiddenObjective = inputStream.ReadBoolean();
        }
        data.moveCameraAtStart = inputStream.ReadBoolean();
        data.camTransitDuration = inputStream.ReadSingle();
        data.alwaysShowInMiddle = inputStream.ReadBoolean();
        if (format_version >= 17) {
            data.alwaysShowInCorner = inputStream.ReadBoolean();
        }
        data.showObjectiveMarker = inputStream.ReadBoolean();
        data.markerText = inputStream.ReadString();
        if (format_version >= 18) {
            data.markAliveOnly = inputStream.ReadBoolean();
        }
        
        result_data = data;
    }

    /// <summary>
    /// Reads the same fields as DeSerialize(Objective), but format_version here is the campaign
    /// file's version, so the gates are 2, 5 and 6 instead of 9, 17 and 18. A campaign version 4
    /// file, for example, has hiddenObjective but neither the corner flag nor markAliveOnly.
    /// </summary>
    static void DeSerialize_Campaign(BinaryReader inputStream, int format_version, out Objective result_data) {
        result_data = null;

        Objective data = new Objective();
        data.objectiveID = inputStream.ReadString();
        data.objectiveDescription = inputStream.ReadString();
        data.state = (ObjectiveState)inputStream.ReadInt32();
        data.team = inputStream.ReadInt32();
        data.targetPosition = inputStream.ReadString();
        data.targetZone = inputStream.ReadString(); 
        data.targetEntityTagName = inputStream.ReadString();
        if (format_version >= 2) {
            data.hiddenObjective = inputStream.ReadBoolean();
        }
        data.moveCameraAtStart = inputStream.ReadBoolean();
        data.camTransitDuration = inputStream.ReadSingle();
        data.alwaysShowInMiddle = inputStream.ReadBoolean();
        if (format_version >= 5) {
            data.alwaysShowInCorner = inputStream.ReadBoolean();
        }
        data.showObjectiveMarker = inputStream.ReadBoolean();
        data.markerText = inputStream.ReadString();
        if (format_version >= 6) {
            data.markAliveOnly = inputStream.ReadBoolean();
        }
        
        // Every objective read through this path is flagged as global. The map reader does not set
        // this flag.
        data.isGlobalObjective = true;
        result_data = data;
    }

    #endregion

    #region Map Tiles and Entities Serialization
    /// <summary>
    /// Tiles and entities are each grouped by asset id, with every instance of that asset listed
    /// under it. Tile instances store position, rotation and occlusion group. Entity instances add
    /// an instance id and their key-value state.
    /// </summary>
    static void Serialize(MapObjects data, BinaryWriter outputStream) {

        // Tiles
        outputStream.Write(data.tiles.Count);
        for (int t = 0; t < data.tiles.Count; t++) {
            outputStream.Write(data.tiles[t].assetID);
            outputStream.Write(data.tiles[t].instances.Count);
            for (int i = 0; i < data.tiles[t].instances.Count; i++) {
                Serialize(data.tiles[t].instances[i].position, outputStream);
                Serialize(data.tiles[t].instances[i].rotation, outputStream);
                // The reader takes this value with ReadInt16, so it occupies two bytes.
                outputStream.Write(data.tiles[t].instances[i].occlusionGroupIndex);
            }
        }

        // Entities
        outputStream.Write(data.entities.Count);
        for (int e = 0; e < data.entities.Count; e++) {
            outputStream.Write(data.entities[e].assetID);
            outputStream.Write(data.entities[e].instances.Count);
            for (int i = 0; i < data.entities[e].instances.Count; i++) {
                // Instance ids are stored from version 13, and the reader numbers instances itself
                // for older maps.
                outputStream.Write(data.entities[e].instances[i].instanceId);
                Serialize(data.entities[e].instances[i].position, outputStream);
                Serialize(data.entities[e].instances[i].rotation, outputStream);
                outputStream.Write(data.entities[e].instances[i].serializedState.Count);
                // Dictionary enumeration order is not fixed, but the reader re-adds entries by
                // key, so the order does not matter. The count written first matches the entries
                // that follow, because SerializeEntityState writes a key and a type tag for every
                // entry.
                foreach (string key in data.entities[e].instances[i].serializedState.Keys) {
                    SerializeEntityState(key, data.entities[e].instances[i].serializedState[key], outputStream);
                }
            }
        }

        // Occlusion Sets
        outputStream.Write(data.numOcclusionSets);
    }
    /// <summary>
    /// Rebuilds tile and entity layers grouped by asset id. Each instance is added to its group
    /// before its fields are read.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, int format_version, out MapObjects result_data) {
        result_data = null;

        MapObjects data = new MapObjects();
        // Tiles
        int tileTypeCount = ReadCount(inputStream);
        data.tiles = new List<TileInstances>(tileTypeCount);
        for (int t = 0; t < tileTypeCount; t++) {
            // The tile asset id is passed to the TileInstances constructor.
            TileInstances curType = new TileInstances(inputStream.ReadInt32());
            data.tiles.Add(curType);
            int instanceCount = ReadCount(inputStream);
            curType.instances = new List<TileInstance>(instanceCount);
            for (int i = 0; i < instanceCount; i++) {
                TileInstance curInstance = new TileInstance();
                curType.instances.Add(curInstance);
                DeSerialize(inputStream, out curInstance.position);
                DeSerialize(inputStream, out curInstance.rotation);
                // Occlusion groups exist from version 4. Older tile instances keep the
                // TileInstance constructor value.
                if (format_version >= 4) {
                    curInstance.occlusionGroupIndex = inputStream.ReadInt16();
                }
            }
        }

        // Entities
        int entityTypeCount = ReadCount(inputStream);
        data.entities = new List<EntityInstances>(entityTypeCount);
        // entityCounter numbers instances across all entity types in file order, starting at 1.
        // For a pre-13 map with two types holding 2 and 3 instances, the ids are 1 through 5.
        int entityCounter = 1;
        for (int e = 0; e < entityTypeCount; e++) {
            EntityInstances curType = new EntityInstances(inputStream.ReadInt32());
            data.entities.Add(curType);
            int instanceCount = ReadCount(inputStream);
            curType.instances = new List<EntityInstance>(instanceCount);
            for (int i = 0; i < instanceCount; i++) {
                EntityInstance curInstance = new EntityInstance();
                curType.instances.Add(curInstance);
                // From version 13 the stored id is used, and the counter is not consulted.
                if (format_version >= 13) {
                    curInstance.instanceId = inputStream.ReadInt32();
                } else {
                    curInstance.instanceId = entityCounter++;
                }
                DeSerialize(inputStream, out curInstance.position);
                DeSerialize(inputStream, out curInstance.rotation);
                // Each state entry describes its own type, so the loop lets DeSerializeEntityState
                // choose the payload format from the tag.
                int stateCount = inputStream.ReadInt32();
                curInstance.serializedState = new Dictionary<string, object>();
                for (int s = 0; s < stateCount; s++) {
                    DeSerializeEntityState(inputStream, format_version, curInstance.serializedState);
                }
            }
        }

        // The occlusion set count exists from version 4.
        if (format_version >= 4) {
            // Occlusion Sets
            data.numOcclusionSets = inputStream.ReadInt32();
        }

        result_data = data;
    }
    #endregion

    #region Terrain Serialization

    /// <summary>
    /// Each map is written as its dimensions followed by the raw bytes of the float array.
    /// Buffer.BlockCopy copies them in the array's row-major memory order. A 257 by 257 height map,
    /// for example, takes 8 bytes of dimensions plus 264,196 bytes of floats.
    /// </summary>
    static void Serialize(TerrainDataHolder data, BinaryWriter outputStream)
    {
            outputStream.Write(data.heightMap.GetLength(0));
            outputStream.Write(data.heightMap.GetLength(1));
            byte[] floatBuffer = new byte[data.heightMap.GetLength(0) * data.heightMap.GetLength(1) * sizeof(float)];
            Buffer.BlockCopy(data.heightMap, 0, floatBuffer, 0, floatBuffer.Length);
            outputStream.Write(floatBuffer);

            // The alpha map has three dimensions; the third is its number of layers per cell. A
            // 512 by 512 map with 4 layers takes 12 bytes of dimensions plus 4,194,304 bytes of
            // floats.
            outputStream.Write(data.alphaMap.GetLength(0));
            outputStream.Write(data.alphaMap.GetLength(1));
            outputStream.Write(data.alphaMap.GetLength(2));
            floatBuffer = new byte[data.alphaMap.GetLength(0) * data.alphaMap.GetLength(1) * data.alphaMap.GetLength(2) * sizeof(float)];
            Buffer.BlockCopy(data.alphaMap, 0, floatBuffer, 0, floatBuffer.Length);
            outputStream.Write(floatBuffer);
    }
    /// <summary>
    /// Reads the height and alpha maps back into new arrays using the stored dimensions. The size
    /// checks run before each allocation.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, int format_version, out TerrainDataHolder result_data) {
        result_data = null;

        TerrainDataHolder data = new TerrainDataHolder();
        int xSize = inputStream.ReadInt32();
        int zSize = inputStream.ReadInt32();
        // The byte total is computed in checked long arithmetic, so dimensions whose product
        // overflows throw OverflowException. CheckRemaining then rejects a negative total or one
        // beyond the bytes left. Once it passes, the same product computed in int on the following
        // lines cannot exceed the payload length.
        CheckRemaining(inputStream, checked((long)xSize * zSize * sizeof(float)));
        data.heightMap = new float[xSize, zSize];
        byte[] floatBuffer = inputStream.ReadBytes(xSize * zSize * sizeof(float));
        // BlockCopy fills the two-dimensional array in the same row-major order the writer used.
        Buffer.BlockCopy(floatBuffer, 0, data.heightMap, 0, floatBuffer.Length);

        xSize = inputStream.ReadInt32();
        zSize = inputStream.ReadInt32();
        // alphaMapIndices is the third dimension, matching GetLength(2) on the writer side.
        int alphaMapIndices = inputStream.ReadInt32();
        CheckRemaining(inputStream, checked((long)xSize * zSize * alphaMapIndices * sizeof(float)));
        data.alphaMap = new float[xSize, zSize, alphaMapIndices];
        floatBuffer = inputStream.ReadBytes(xSize * zSize * alphaMapIndices * sizeof(float));
        Buffer.BlockCopy(floatBuffer, 0, data.alphaMap, 0, floatBuffer.Length);

        result_data = data;
    }

    #endregion

    #region Vector and Rotation Serialization

    /// <summary>
    /// Three floats in x, y, z order, twelve bytes.
    /// </summary>
    static void Serialize(Vector3Serializer data, BinaryWriter outputStream) {
        outputStream.Write(data.x);
        outputStream.Write(data.y);
        outputStream.Write(data.z);
    }

    static void DeSerialize(BinaryReader inputStream, out Vector3Serializer result_data) {
        result_data = new Vector3Serializer();
        result_data.x = inputStream.ReadSingle();
        result_data.y = inputStream.ReadSingle();
        result_data.z = inputStream.ReadSingle();
    }

    /// <summary>
    /// Four floats in x, y, z, w order, sixteen bytes. The reader restores them in the same order.
    /// </summary>
    static void Serialize(QuaternionSerializer data, BinaryWriter outputStream) {
        outputStream.Write(data.x);
        outputStream.Write(data.y);
        outputStream.Write(data.z);
        outputStream.Write(data.w);
    }

    static void DeSerialize(BinaryReader inputStream, out QuaternionSerializer result_data) {
        result_data = new QuaternionSerializer();
        result_data.x = inputStream.ReadSingle();
        result_data.y = inputStream.ReadSingle();
        result_data.z = inputStream.ReadSingle();
        result_data.w = inputStream.ReadSingle();
    }

    #endregion

    #region Dialogues Serialization

    /// <summary>
    /// Each topic writes its takes paired by index with takeTargets, then the added and removed
    /// topic ids, the inclusion and exclusion objective conditions, the required items, the
    /// remove-items flag and the script responses. takeTargets must hold at least as many entries
    /// as takes, because both are indexed by the same counter.
    /// </summary>
    static void Serialize(Dialogue data, BinaryWriter outputStream) {
        outputStream.Write(data.dialogueID != null ? data.dialogueID: string.Empty);
        outputStream.Write(data.entityTagName != null ? data.entityTagName: string.Empty);
        outputStream.Write(data.greetingTopicID != null ? data.greetingTopicID: string.Empty);
        outputStream.Write(data.topics.Count);
            for (int i = 0; i < data.topics.Count; i++) {
                DialogueTopic topic = data.topics[i];
                outputStream.Write(topic.topicID != null ? topic.topicID : string.Empty);
                outputStream.Write(topic.activeAtStart);
                outputStream.Write(topic.repeatable);
                outputStream.Write(topic.buttonText != null ? topic.buttonText : string.Empty);
                outputStream.Write(topic.takes.Count);
                for (int t = 0; t < topic.takes.Count; t++) {
                    outputStream.Write(topic.takes[t] != null ? topic.takes[t] : string.Empty);
                    outputStream.Write(topic.takeTargets[t] != null ? topic.takeTargets[t] : string.Empty);
                    
                } 
                outputStream.Write(topic.addedTopicIDs.Count);
                for (int t = 0; t < topic.addedTopicIDs.Count; t++) {
                    outputStream.Write(topic.addedTopicIDs[t] != null ? topic.addedTopicIDs[t] : string.Empty);
                }
                outputStream.Write(topic.removedTopicIDs.Count);
                for (int t = 0; t < topic.removedTopicIDs.Count; t++) {
                    outputStream.Write(topic.removedTopicIDs[t] != null ? topic.removedTopicIDs[t] : string.Empty);
                }
                outputStream.Write(topic.inclusionObjectiveID != null ? topic.inclusionObjectiveID : string.Empty);
                // The objective states are stored as enum integers.
                outputStream.Write((int)topic.inclusionObjectiveState);
                outputStream.Write(topic.exclusionObjectiveID != null ? topic.exclusionObjectiveID : string.Empty);
                outputStream.Write((int)topic.exclusionObjectiveState);
                outputStream.Write(topic.inclusionItemRefs.Count);
                for (int ii = 0; ii < topic.inclusionItemRefs.Count; ii++) {
                    Serialize(topic.inclusionItemRefs[ii], outputStream);
                }
                outputStream.Write(topic.removeitems);
                outputStream.Write(topic.responses.Count);
                for (int r = 0; r < topic.responses.Count; r++) {
                    ScriptEventResponse response = topic.responses[r];
                    // Each response is written as type, target type, two target ids, two objective
                    // states, team, amount and a list of item refs.
                    outputStream.Write((int)response.responseType);
                    outputStream.Write((int)response.responseTargetType);
                    outputStream.Write(response.responseTargetID);
                    outputStream.Write(response.responseTargetID2);
                    outputStream.Write((int)response.responseObjectiveState);
                    outputStream.Write((int)response.responseObjectiveStateFilter);
                    outputStream.Write(response.responseTeam);
                    outputStream.Write(response.responseAmount);
                    outputStream.Write(response.responseItemRefs.Count);
                    for (int ir = 0; ir < response.responseItemRefs.Count; ir++) {
                        Serialize(response.responseItemRefs[ir], outputStream);
                    }
                }
            }
    }

    /// <summary>
    /// Topics are appended to data.topics, the list the Dialogue object supplies. Each topic's
    /// topicIndex is set to its position in the file.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, int format_version, out Dialogue result_data) {
        result_data = null;

        Dialogue data = new Dialogue();
        data.dialogueID = inputStream.ReadString();
        data.entityTagName = inputStream.ReadString();
        data.greetingTopicID = inputStream.ReadString();
        int topicCount = inputStream.ReadInt32();
            for (int t = 0; t < topicCount; t++) {
                DialogueTopic topic = new DialogueTopic(data);
                data.topics.Add(topic);
                topic.topicID = inputStream.ReadString();
                topic.activeAtStart = inputStream.ReadBoolean();
                // The repeatable flag exists from version 15. Older topics keep the DialogueTopic
                // constructor value.
                if (format_version >= 15) {
                    topic.repeatable = inputStream.ReadBoolean();
                }
                topic.buttonText = inputStream.ReadString();
                topic.topicIndex = t;
                int takeCount = ReadCount(inputStream);
                topic.takes = new List<string>(takeCount);
                topic.takeTargets = new List<string>(takeCount);
                // Takes and their targets are read as pairs, so both lists end up the same length.
                for (int take = 0; take < takeCount; take++) {
                    topic.takes.Add(inputStream.ReadString());
                    topic.takeTargets.Add(inputStream.ReadString());
                }

                int addedTopicCount = ReadCount(inputStream);
                topic.addedTopicIDs = new List<string>(addedTopicCount);
                for (int a = 0; a < addedTopicCount; a++) {
                    topic.addedTopicIDs.Add(inputStream.ReadString());
                }
                int removedTopicCount = ReadCount(inputStream);
                topic.removedTopicIDs = new List<string>(removedTopicCount);
                for (int r = 0; r < removedTopicCount; r++) {
                    topic.removedTopicIDs.Add(inputStream.ReadString());
                }
                topic.inclusionObjectiveID = inputStream.ReadString();
                topic.inclusionObjectiveState = (ObjectiveState)inputStream.ReadInt32();
                topic.exclusionObjectiveID = inputStream.ReadString();
                topic.exclusionObjectiveState = (ObjectiveState)inputStream.ReadInt32();
                int numItemReqs = ReadCount(inputStream);
                topic.inclusionItemRefs = new List<ItemRef>(numItemReqs);
                for (int ir = 0; ir < numItemReqs; ir++) {
                    ItemRef itemRef;
                    // Item amounts were ints before version 14 and floats from then on. Entries
                    // with id ASSET_ID_NONE come back null and are still added, unlike character
                    // item lists, which drop them.
                    DeSerialize(inputStream, format_version < 14, out itemRef);
                    topic.inclusionItemRefs.Add(itemRef);
                }
                topic.removeitems =inputStream.ReadBoolean();

                // The stored value is turned into one UpdateObjective response only when its id is
                // non-empty. With an empty id, both values are read and discarded, and
                // topic.responses is not assigned here.
                if (format_version >= 7 && format_version <= 9) {
                    // old code had just one type of outcome in addition to sending a new topic
                    string updatedObjectiveID = inputStream.ReadString();
                    int updatedObjectiveState = inputStream.ReadInt32();
                    if (updatedObjectiveID.Length > 0) {
                        topic.responses = new List<ScriptEventResponse>();
                        ScriptEventResponse scriptResponse = new ScriptEventResponse();
                        topic.responses.Add(scriptResponse);
                        scriptResponse.responseType = ScriptResponseType.UpdateObjective;
                        scriptResponse.responseTargetID = updatedObjectiveID;
                        scriptResponse.responseObjectiveState = (ObjectiveState)updatedObjectiveState;
                    }
                }
                // Version 10 and later store a count-prefixed response list. Versions 7 to 9 use
                // the branch above instead, so at most one of the two applies to a topic.
                if (format_version >= 10) {
                    int responseCount = ReadCount(inputStream);
                    topic.responses = new List<ScriptEventResponse>(responseCount);
                    for (int r = 0; r < responseCount; r++) {
                        ScriptEventResponse response = new ScriptEventResponse();
                        topic.responses.Add(response);
                        response.responseType = (ScriptResponseType)inputStream.ReadInt32();
                        response.responseTargetType = (ScriptResponseTargetType)inputStream.ReadInt32();
                        response.responseTargetID = inputStream.ReadString();
                        response.responseTargetID2 = inputStream.ReadString();
                        response.responseObjectiveState = (ObjectiveState)inputStream.ReadInt32();
                        response.responseObjectiveStateFilter = (ObjectiveState)inputStream.ReadInt32();
                        response.responseTeam = inputStream.ReadInt32();
                        response.responseAmount = inputStream.ReadSingle();
                        // Item refs are appended to the responseItemRefs list the
                        // ScriptEventResponse already holds.
                        int irCount = inputStream.ReadInt32();
                        for (int ir = 0; ir < irCount; ir++) {
                            ItemRef itemRef;
                            DeSerialize(inputStream, format_version < 14, out itemRef);
                            response.responseItemRefs.Add(itemRef);
                        }
                    }
                }
            }

        result_data = data;
    }

    #endregion

    #region Transmissions Serialization

    /// <summary>
    /// A transmission is its id followed by pages, and each page is a sender name, a portrait and
    /// the page text.
    /// </summary>
    static void Serialize(RadioTransmission data, BinaryWriter outputStream) {
        outputStream.Write(data.transmissionID != null ? data.transmissionID: string.Empty);
        outputStream.Write(data.pages.Count);
            for (int p = 0; p < data.pages.Count; p++) {
                outputStream.Write(data.pages[p].senderName);
                outputStream.Write(data.pages[p].portrait);
                outputStream.Write(data.pages[p].pageText);
        }
    }

    /// <summary>
    /// No field here depends on format_version. The map reader decides whether the transmission
    /// block exists at all.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, int format_version, out RadioTransmission result_data) {
        
        RadioTransmission data = new RadioTransmission();
        data.transmissionID = inputStream.ReadString();
        int pageCount = ReadCount(inputStream);
        data.pages = new List<RadioTransmissionPage>(pageCount);
            for (int p = 0; p < pageCount; p++) {
                RadioTransmissionPage page = new RadioTransmissionPage();
                page.senderName = inputStream.ReadString();
                page.portrait = inputStream.ReadString();
                page.pageText = inputStream.ReadString();
                data.pages.Add(page);
        }

        result_data = data;
    }

    #endregion

    #region Entity State Serialization

    /// <summary>
    /// Writes a key, a type tag and the value. The tag is normally the runtime type's short name,
    /// such as Int32, Single or String. The two list types get fixed tags because their generic
    /// name alone, List`1, would not tell them apart. Enums get an Enum: prefix before their type
    /// name. For example, an int 7 is written as the key string, the tag Int32 and four bytes
    /// holding 7.
    /// </summary>
    static void SerializeEntityState(string key, object value, BinaryWriter outputStream) {
        outputStream.Write(key != null ? key : string.Empty);
        // Calling GetType on a null value throws, so state dictionaries cannot be saved with null
        // values.
        string typeName = value.GetType().Name;
        if (value is List<ItemRef>) {
            typeName = "List:ItemRef";
        } else if (value is List<string>) {
            typeName = "List:string";
        } else if (value is System.Enum) {
            typeName = "Enum:"+typeName;
        }
        outputStream.Write(typeName != null ? typeName : string.Empty);

        // The list and enum tests come after the concrete classes. Each branch writes the payload
        // format DeSerializeEntityState expects for the same tag.
        if (value is int) {
            outputStream.Write((int)value);
        } else if (value is short) {
            outputStream.Write((short)value);
        } else if (value is long) {
            outputStream.Write((long)value);
        } else if (value is uint) {
            outputStream.Write((uint)value);
        } else if (value is ushort) {
            outputStream.Write((ushort)value);
        } else if (value is ulong) {
            outputStream.Write((ulong)value);
        } else if (value is byte) {
            outputStream.Write((byte)value);
        } else if (value is bool) {
            outputStream.Write((bool)value);
        } else if (value is float) {
            outputStream.Write((float)value);
        } else if (value is double) {
            outputStream.Write((double)value);
        } else if (value is string) {
            outputStream.Write((string)value != null ? (string)value : string.Empty);
        } else if (value is char) {
            outputStream.Write((char)value);
        } else if (value is BarricadeProperties) {
            Serialize((BarricadeProperties)value, outputStream);
        } else if (value is TurretProperties) {
            Serialize((TurretProperties)value, outputStream);
        } else if (value is DoorProperties) {
            Serialize((DoorProperties)value, outputStream);
        } else if (value is VehicleData) {
            Serialize((VehicleData)value, outputStream);
        } else if (value is LightData) {
            Serialize((LightData)value, outputStream);
        } else if (value is ItemRef) {
            Serialize((ItemRef)value, outputStream);
        } else if (value is Vector3Serializer) {
            Serialize((Vector3Serializer)value, outputStream);
        } else if (value is ColorWrapper) {
            Serialize((ColorWrapper)value, outputStream);
        } else if (value is List<ItemRef>) {
            // A list is written as its count and then each entry. Null ItemRef entries still take
            // eight bytes through Serialize(ItemRef).
            List<ItemRef> refs = value as List<ItemRef>;
            outputStream.Write(refs.Count);
            foreach (ItemRef ref_item in refs) {
                Serialize(ref_item, outputStream);
            }
        } else if (value is List<string>) {
            List<string> names = value as List<string>;
            outputStream.Write(names.Count);
            foreach (string curName in names) {
                outputStream.Write(curName != null ? curName : string.Empty);
            }
        } else if (value is System.Enum) {
            // Enums are written by member name, not by number. Renumbering an enum keeps saved
            // values valid, but renaming a member makes Enum.Parse fail on load.
            outputStream.Write(value.ToString() != null ? value.ToString() : string.Empty);
        } else {
            // For an unsupported type, the key and its type-name tag are already written but no
            // payload follows. The reader does not recognise that tag, so it reads nothing more
            // and drops the key, which keeps the stream aligned.
            Debug.LogError("Unsupported type: "+value.GetType());
        }
    }

    /// <summary>
    /// Reads one key, type tag and value, and adds the value to stateDict. The tag selects the
    /// reader, and legacy int item amounts apply when the map version is below 14. A value that
    /// reads as null, such as an ItemRef with id ASSET_ID_NONE or an unrecognised tag, is not
    /// added, so that key is absent after loading. A key already present makes Dictionary.Add
    /// throw.
    /// </summary>
    static void DeSerializeEntityState(BinaryReader inputStream, int format_version, Dictionary<string, object> stateDict) {
        string key = inputStream.ReadString();
        string typeName = inputStream.ReadString();

        object value = null;
        if ("Int32".Equals(typeName)) {
            value = inputStream.ReadInt32();
        } else if ("Int16".Equals(typeName)) {
            value = inputStream.ReadInt16();
        } else if ("Int64".Equals(typeName)) {
            value = inputStream.ReadInt64();
        } else if ("UInt32".Equals(typeName)) {
            value = inputStream.ReadUInt32();
        } else if ("UInt16".Equals(typeName)) {
            value = inputStream.ReadUInt16();
        } else if ("UInt64".Equals(typeName)) {
            value = inputStream.ReadUInt64();
        } else if ("Byte".Equals(typeName)) {
            value = inputStream.ReadByte();
        } else if ("Boolean".Equals(typeName)) {
            value = inputStream.ReadBoolean();
        } else if ("Single".Equals(typeName)) {
            value = inputStream.ReadSingle();
        } else if ("Double".Equals(typeName)) {
            value = inputStream.ReadDouble();
        } else if ("String".Equals(typeName)) {
            value = inputStream.ReadString();
        } else if ("Char".Equals(typeName)) {
            value = inputStream.ReadChar();
        } else if ("BarricadeProperties".Equals(typeName)) {
            BarricadeProperties holder = null;
            DeSerialize(inputStream, format_version, out holder);
            value = holder;
        } else if ("TurretProperties".Equals(typeName)) {
            TurretProperties holder = null;
            DeSerialize(inputStream, format_version, out holder);
            value = holder;
        } else if ("DoorProperties".Equals(typeName)) {
            DoorProperties holder = null;
            DeSerialize(inputStream, format_version, out holder);
            value = holder;
        } else if ("LightData".Equals(typeName)) {
            LightData holder = null;
            DeSerialize(inputStream, format_version, out holder);
            value = holder;
        } else if ("VehicleData".Equals(typeName)) {
            VehicleData holder = null;
            DeSerialize(inputStream, format_version, out holder);
            value = holder;
        } else if ("ItemRef".Equals(typeName)) {
            ItemRef holder = null;
            // Item amounts in entity state follow the same version-14 switch from int to float as
            // in dialogues.
            DeSerialize(inputStream, format_version < 14, out holder);
            value = holder;
        } else if ("Vector3Serializer".Equals(typeName)) {
            Vector3Serializer holder = new Vector3Serializer();
            DeSerialize(inputStream, out holder);
            value = holder;
        } else if ("ColorWrapper".Equals(typeName)) {
            ColorWrapper holder = new ColorWrapper(Color.black);
            DeSerialize(inputStream, out holder);
            value = holder;
        } else if ("List:ItemRef".Equals(typeName)) {
            int numReferences = ReadCount(inputStream);
            List<ItemRef> holder = new List<ItemRef>(numReferences);
            for (int r = 0; r < numReferences; r++) {
                ItemRef ref_item = null;
                DeSerialize(inputStream, format_version < 14, out ref_item);
                // Null entries from ASSET_ID_NONE ids are kept in the list, so the loaded list has
                // exactly the stored count.
                holder.Add(ref_item);
            }
            value = holder;
        } else if ("List:string".Equals(typeName)) {
            int numStrings = ReadCount(inputStream);
            List<string> holder = new List<string>(numStrings);
            for (int r = 0; r < numStrings; r++) {
                holder.Add(inputStream.ReadString());
            }
            value = holder;
        } else if (typeName.StartsWith("Enum:")) {
            // Substring(5) removes the five-character Enum: prefix and leaves the type name.
            string realTypeName = typeName.Substring(5);
            string enumValue = inputStream.ReadString();
            // Tags naming TempScriptTriggerType or TempScriptResponseType are resolved as
            // ScriptTriggerType and ScriptResponseType.
            if (realTypeName == "TempScriptTriggerType") {
                realTypeName = "ScriptTriggerType";
            }
            if (realTypeName == "TempScriptResponseType") {
                realTypeName = "ScriptResponseType";
            }
            // Type.GetType receives only the stored short type name, and Enum.Parse then converts
            // the member name. A member name not defined in that enum makes Parse throw, which
            // aborts the map load.
            value = System.Enum.Parse(Type.GetType(realTypeName), enumValue);
        } else {
            Debug.LogError("Unsupported type: "+typeName);
        }

        // Skipping null values keeps a missing or unreadable entry from being stored as a null
        // value.
        if (value != null) {
            stateDict.Add(key, value);
        }
    }

    #endregion

    #region Barricade Properties Serialization

    /// <summary>
    /// The reader takes the two HP values as four-byte floats and the four damage-resistance values
    /// as four-byte ints, in this order.
    /// </summary>
    static void Serialize(BarricadeProperties data, BinaryWriter outputStream) {
        outputStream.Write(data.currentHP);
        outputStream.Write(data.maxHP);
        outputStream.Write(data.mechanicalDR);
        outputStream.Write(data.fireDR);
        outputStream.Write(data.explosionDR);
        outputStream.Write(data.energyDR);
    }

    static void DeSerialize(BinaryReader inputStream, int format_version, out BarricadeProperties result_data) {
        result_data = new BarricadeProperties();
        result_data.currentHP = inputStream.ReadSingle();
        result_data.maxHP = inputStream.ReadSingle();
        result_data.mechanicalDR = inputStream.ReadInt32();
        result_data.fireDR = inputStream.ReadInt32();
        result_data.explosionDR = inputStream.ReadInt32();
        result_data.energyDR = inputStream.ReadInt32();
    }

    #endregion

    #region Turret Properties Serialization

    /// <summary>
    /// Same layout as barricades, with detectionSkill appended as a four-byte int.
    /// </summary>
    static void Serialize(TurretProperties data, BinaryWriter outputStream) {
        outputStream.Write(data.currentHP);
        outputStream.Write(data.maxHP);
        outputStream.Write(data.mechanicalDR);
        outputStream.Write(data.fireDR);
        outputStream.Write(data.explosionDR);
        outputStream.Write(data.energyDR);
        outputStream.Write(data.detectionSkill);
    }

    static void DeSerialize(BinaryReader inputStream, int format_version, out TurretProperties result_data) {
        result_data = new TurretProperties();
        result_data.currentHP = inputStream.ReadSingle();
        result_data.maxHP = inputStream.ReadSingle();
        result_data.mechanicalDR = inputStream.ReadInt32();
        result_data.fireDR = inputStream.ReadInt32();
        result_data.explosionDR = inputStream.ReadInt32();
        result_data.energyDR = inputStream.ReadInt32();
        result_data.detectionSkill = inputStream.ReadInt32();
    }
    #endregion

    #region Door Property Serialization

    /// <summary>
    /// Same layout as barricades, with requiredLockPickSkill appended as a four-byte int.
    /// </summary>
    static void Serialize(DoorProperties data, BinaryWriter outputStream) {
        outputStream.Write(data.currentHP);
        outputStream.Write(data.maxHP);
        outputStream.Write(data.mechanicalDR);
        outputStream.Write(data.fireDR);
        outputStream.Write(data.explosionDR);
        outputStream.Write(data.energyDR);
        outputStream.Write(data.requiredLockPickSkill);
    }

    static void DeSerialize(BinaryReader inputStream, int format_version, out DoorProperties result_data) {
        result_data = new DoorProperties();
        result_data.currentHP = inputStream.ReadSingle();
        result_data.maxHP = inputStream.ReadSingle();
        result_data.mechanicalDR = inputStream.ReadInt32();
        result_data.fireDR = inputStream.ReadInt32();
        result_data.explosionDR = inputStream.ReadInt32();
        result_data.energyDR = inputStream.ReadInt32();
        result_data.requiredLockPickSkill = inputStream.ReadInt32();
    }
    #endregion

    #region ItemRef Serialization

    /// <summary>
    /// Every reference takes eight bytes: a four-byte id and a four-byte float amount. A null
    /// reference is written as id 0 and amount 0, so list counts and later field positions stay the
    /// same whether or not a slot is filled.
    /// </summary>
    static void Serialize(ItemRef data, BinaryWriter outputStream) {
        outputStream.Write(data == null ? 0 : data.itemID);
        outputStream.Write(data == null ? 0f : data.amount);
    }

    /// <summary>
    /// legacyAmount chooses how the second four bytes are read: as an int for older formats that
    /// stored whole amounts, or as a float otherwise. The conditional expression has type float, so
    /// a legacy 5 becomes 5f. Reading those same bytes as a float would give a value near zero. A
    /// result whose id equals ASSET_ID_NONE is replaced by null.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, bool legacyAmount, out ItemRef result_data) {
        result_data = new ItemRef(inputStream.ReadInt32(), legacyAmount ? inputStream.ReadInt32() : inputStream.ReadSingle());
        if (result_data.itemID == AssetDB.ASSET_ID_NONE) {
            result_data = null;
        }
    }

    #endregion

    #region Vehicle Data Serialization

    /// <summary>
    /// Writes the vehicle name, its handling floats, its four damage resistances and then the
    /// seats. Each seat is a name, a type, an item id and a mount point index.
    /// </summary>
    static void Serialize(VehicleData data, BinaryWriter outputStream) {
        outputStream.Write(data.name != null ? data.name : string.Empty);
        outputStream.Write(data.maxHP);
        outputStream.Write(data.collisionDamage);
        outputStream.Write(data.maxSpeed);
        outputStream.Write(data.acceleration);
        outputStream.Write(data.turnRate);
        outputStream.Write(data.brakeStrength);
        outputStream.Write(data.mechanicalDR);
        outputStream.Write(data.fireDR);
        outputStream.Write(data.explosionDR);
        outputStream.Write(data.energyDR);
        outputStream.Write(data.seats.Count);
        for (int s = 0; s < data.seats.Count; s++) {
            outputStream.Write(data.seats[s].name != null ? data.seats[s].name : string.Empty);
            outputStream.Write((int)data.seats[s].type);
            outputStream.Write(data.seats[s].itemID);
            outputStream.Write(data.seats[s].itemMountPointIndex);
        }
    }

    static void DeSerialize(BinaryReader inputStream, int format_version, out VehicleData result_data) {
        result_data = new VehicleData();
        result_data.name = inputStream.ReadString();
        result_data.maxHP = inputStream.ReadSingle();
        result_data.collisionDamage = inputStream.ReadSingle();
        result_data.maxSpeed = inputStream.ReadSingle();
        result_data.acceleration = inputStream.ReadSingle();
        result_data.turnRate = inputStream.ReadSingle();
        result_data.brakeStrength = inputStream.ReadSingle();
        result_data.mechanicalDR = inputStream.ReadInt32();
        result_data.fireDR = inputStream.ReadInt32();
        result_data.explosionDR = inputStream.ReadInt32();
        result_data.energyDR = inputStream.ReadInt32();
        // The seat count is checked before it sizes the list. Each seat is added before its fields
        // are read.
        int seatCount = ReadCount(inputStream);
        result_data.seats = new List<Seat>(seatCount);
        for (int s = 0; s < seatCount; s++) {
            Seat seat = new Seat();
            result_data.seats.Add(seat);
            seat.name = inputStream.ReadString();
            seat.type = (SeatType)inputStream.ReadInt32();
            seat.itemID = inputStream.ReadInt32();
            seat.itemMountPointIndex = inputStream.ReadInt32();
        }
    }

    #endregion

    #region Light Data Serialization

    /// <summary>
    /// Colors go through the ColorWrapper serializer, three floats each. The reader takes
    /// flickerSpeed and FlickerRandomFactor as four-byte ints and the other numbers as floats.
    /// </summary>
    static void Serialize(LightData data, BinaryWriter outputStream) {
        Serialize(data.baseColor, outputStream);
        outputStream.Write(data.baseIntensity);
        outputStream.Write(data.range);
        outputStream.Write(data.transitionSpeed);
        outputStream.Write(data.doFlicker);
        Serialize(data.flickerColor, outputStream);
        outputStream.Write(data.flickerIntensity);
        outputStream.Write(data.flickerSpeed);
        outputStream.Write(data.FlickerRandomFactor);
        outputStream.Write(data.moveRadius);
        outputStream.Write(data.doBlink);
        outputStream.Write(data.onDurationSec);
        outputStream.Write(data.offDurationSec);
    }

    static void DeSerialize(BinaryReader inputStream, int format_version, out LightData result_data) {
        result_data = new LightData();
        DeSerialize(inputStream, out result_data.baseColor);
        result_data.baseIntensity = inputStream.ReadSingle();
        result_data.range = inputStream.ReadSingle();
        result_data.transitionSpeed = inputStream.ReadSingle();
        result_data.doFlicker = inputStream.ReadBoolean();
        DeSerialize(inputStream, out result_data.flickerColor);
        result_data.flickerIntensity = inputStream.ReadSingle();
        result_data.flickerSpeed = inputStream.ReadInt32();
        result_data.FlickerRandomFactor = inputStream.ReadInt32();
        result_data.moveRadius = inputStream.ReadSingle();
        result_data.doBlink = inputStream.ReadBoolean();
        result_data.onDurationSec = inputStream.ReadSingle();
        result_data.offDurationSec = inputStream.ReadSingle();
    }

    #endregion

    #endregion

    #region Campaign File Format

    /// <summary>
    /// Current campaign version. Global objectives were added at version 2 and the barracks roster
    /// at 3. squadSize was added at 4. Versions 5 and 6 gate two objective flags read by
    /// DeSerialize_Campaign.
    /// </summary>
    const int CAMPAIGNDATA_FORMAT_VERSION = 6;

    /// <summary>
    /// Eight-byte marker written before the length prefix of a campaign file and compared byte for
    /// byte on load.
    /// </summary>
    static byte[] CAMPAIGNDATA_HEADER = new byte[] { 67, 65, 77, 80, 65, 73, 71, 78 };  // "CAMPAIGN"

    /// <summary>
    /// Same layout as the map writer, with the campaign header: header, four-byte uncompressed
    /// length, deflated payload. Exceptions are not caught and reach the caller.
    /// </summary>
    public static void SerializeCampaignDataToFile(CampaignData data, string filePath) {
        using (MemoryStream uncompressedStream = new MemoryStream()) {
            using (BinaryWriter outputStream = new BinaryWriter(uncompressedStream, System.Text.Encoding.UTF8)) {
                Serialize(data, outputStream);
                byte[] uncompressedData = uncompressedStream.ToArray();
                using (MemoryStream compressedStream = new MemoryStream()) {
                    using (BinaryWriter finalOutput = new BinaryWriter(compressedStream, System.Text.Encoding.UTF8)) {
                        using (DeflaterOutputStream compressedDataStream = new DeflaterOutputStream(compressedStream)) {
                            finalOutput.Write(CAMPAIGNDATA_HEADER, 0, 8);
                            finalOutput.Write(uncompressedData.Length);
                            compressedDataStream.Write(uncompressedData, 0, uncompressedData.Length);
                            compressedDataStream.Flush();
                            compressedDataStream.Close();

                            byte[] compressedData = compressedStream.ToArray();
                            // The same exact-length copy as in the map writer. The campaign
                            // reader, like the map reader, stops after the stated uncompressed
                            // length.
                            int nonZeroLength = compressedData.Length;
                            byte[] trimmedCompressedData = new byte[nonZeroLength];
                            Buffer.BlockCopy(compressedData, 0, trimmedCompressedData, 0, nonZeroLength);

                            File.WriteAllBytes(filePath, trimmedCompressedData);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads a campaign file with the same header, length and inflate steps as the map loader. On
    /// failure it logs, shows a message through GUIManager and rethrows.
    /// </summary>
    public static CampaignData DeSerializeCampaignDataFromFile(string filePath) {
        try {
            byte[] fileData = File.ReadAllBytes(filePath);
            using (MemoryStream memoryStream = new MemoryStream(fileData)) {
                using (BinaryReader inputReader = new BinaryReader(memoryStream, System.Text.Encoding.UTF8)) {
                    using (InflaterInputStream inflaterStream = new InflaterInputStream(memoryStream)) {

                        byte[] header = inputReader.ReadBytes(8);
                        if (!header.SequenceEqual(CAMPAIGNDATA_HEADER)) {
                            throw new InvalidDataException("Invalid header");
                        }

                        int uncompressedDataLength = inputReader.ReadInt32();
                        fileData = ReadInflatedData(inflaterStream, uncompressedDataLength);
                    }
                }
            }

            MemoryStream finalMemoryStream = new MemoryStream(fileData);
            BinaryReader finalInputReader = new BinaryReader(finalMemoryStream, System.Text.Encoding.UTF8);
            CampaignData data;
            DeSerialize(finalInputReader, out data);

            return data;
        } catch (Exception e) {
            string errorMsg = "Could not load map file" + filePath;
            Debug.LogError(errorMsg);
            Debug.LogException(e);
            GUIManager.GetInstance().ShowMessage("Could not load map:\n" + e.Message);
            throw e;
        }
    }

    /// <summary>
    /// Resource-path variant of the campaign loader. A missing or non-text asset leaves ta null, so
    /// reading its bytes throws into the catch block.
    /// </summary>
    public static CampaignData DeSerializeCampaignDataFromResource(string filePath) {
        try {
            TextAsset ta = Resources.Load(filePath) as TextAsset;

            byte[] fileData = ta.bytes;
            using (MemoryStream memoryStream = new MemoryStream(fileData)) {
                using (BinaryReader inputReader = new BinaryReader(memoryStream, System.Text.Encoding.UTF8)) {
                    using (InflaterInputStream inflaterStream = new InflaterInputStream(memoryStream)) {

                        byte[] header = inputReader.ReadBytes(8);
                        if (!header.SequenceEqual(CAMPAIGNDATA_HEADER)) {
                            throw new InvalidDataException("Invalid header");
                        }

                        int uncompressedDataLength = inputReader.ReadInt32();
                        fileData = ReadInflatedData(inflaterStream, uncompressedDataLength);
                    }
                }
            }

            MemoryStream finalMemoryStream = new MemoryStream(fileData);
            BinaryReader finalInputReader = new BinaryReader(finalMemoryStream, System.Text.Encoding.UTF8);
            CampaignData data;
            DeSerialize(finalInputReader, out data);

            return data;
        } catch (Exception e) {
            string errorMsg = "Could not load map file" + filePath;
            Debug.LogError(errorMsg);
            Debug.LogException(e);
            GUIManager.GetInstance().ShowMessage("Could not load map:\n" + e.Message);
            throw e;
        }
    }

    /// <summary>
    /// Writes the campaign header fields, the player character, the locations, the global
    /// objectives and the barracks roster. Older readers stop before the blocks their version
    /// lacks.
    /// </summary>
    static void Serialize(CampaignData data, BinaryWriter outputStream) {
        outputStream.Write(CAMPAIGNDATA_FORMAT_VERSION);

        outputStream.Write(data.publishedFileID);
        outputStream.Write(data.author);

        outputStream.Write(data.campaignName != null ? data.campaignName : string.Empty);
        outputStream.Write(data.description != null ? data.description : string.Empty);

        outputStream.Write(data.squadSize);
        // The player character is a full character record with its own character version, read
        // back by DeSerialize(CharacterData).
        Serialize(data.playerCharacter, outputStream);

        outputStream.Write(data.locations.Count);
        for (int l = 0; l < data.locations.Count; l++) {
            CampaignLocation location = data.locations[l];
            outputStream.Write(location.locationName != null ? location.locationName : string.Empty);
            outputStream.Write(location.missionName != null ? location.missionName: string.Empty);
            // The world map position is stored as two floats.
            outputStream.Write(location.worldMapPosition.x);
            outputStream.Write(location.worldMapPosition.y);
            outputStream.Write((int)location.locationSize);
            outputStream.Write(location.canBeRevisited);
            outputStream.Write(location.inclusionObjectiveID != null ? location.inclusionObjectiveID : string.Empty);
            outputStream.Write((int)location.inclusionObjectiveState);
            outputStream.Write(location.exclusionObjectiveID != null ? location.exclusionObjectiveID : string.Empty);
            outputStream.Write((int)location.exclusionObjectiveState);
        }

        outputStream.Write(data.globalObjectives.Count);
        for (int o = 0; o < data.globalObjectives.Count; o++) {
            // Global objectives use the shared Objective layout. On load, DeSerialize_Campaign
            // reads them with campaign-version gates.
            Serialize(data.globalObjectives[o], outputStream);
        }

        outputStream.Write(data.barracksRoster.Count);
        for (int r = 0; r < data.barracksRoster.Count; r++) {
            // Roster members are full character records, and only readers at version 3 or later
            // expect them.
            Serialize(data.barracksRoster[r], outputStream);
        }
    }

    /// <summary>
    /// Reads a campaign of any version up to CAMPAIGNDATA_FORMAT_VERSION. Blocks added in later
    /// versions are not assigned for older files.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, out CampaignData result_data) {
        result_data = null;

        int format_version = inputStream.ReadInt32();
        if (format_version > CAMPAIGNDATA_FORMAT_VERSION) {
            throw new InvalidDataException("Unsupported format version!\nFile version: " + format_version + ", supported max version: " + CAMPAIGNDATA_FORMAT_VERSION);
        }
        CampaignData data = new CampaignData();

        data.publishedFileID = inputStream.ReadUInt64();
        data.author = inputStream.ReadUInt64();

        data.campaignName = inputStream.ReadString();
        data.description = inputStream.ReadString();

        // squadSize is stored from version 4, between the description and the player character.
        // Older campaigns keep the CampaignData constructor value.
        if (format_version >= 4) {
            data.squadSize = inputStream.ReadInt32();            
        }

        DeSerialize(inputStream, out data.playerCharacter);

        int numLocations = ReadCount(inputStream);
        data.locations = new List<CampaignLocation>(numLocations);
        for (int t = 0; t < numLocations; t++) {
            CampaignLocation location = new CampaignLocation();
            location.locationName = inputStream.ReadString();
            location.missionName = inputStream.ReadString();
            // Vector2 is a struct, so it is created first and its x and y are then set on the copy
            // stored in the location.
            location.worldMapPosition = new Vector2();
            location.worldMapPosition.x = inputStream.ReadSingle();
            location.worldMapPosition.y = inputStream.ReadSingle();
            location.locationSize = (MapLocationSize)inputStream.ReadInt32();
            location.canBeRevisited = inputStream.ReadBoolean();
            location.inclusionObjectiveID = inputStream.ReadString();
            location.inclusionObjectiveState = (ObjectiveState)inputStream.ReadInt32();
            location.exclusionObjectiveID = inputStream.ReadString();
            location.exclusionObjectiveState = (ObjectiveState)inputStream.ReadInt32();
            data.locations.Add(location);
        }

        // Global objectives start at version 2. DeSerialize_Campaign marks each one as global.
        if (format_version >= 2) {
            int numObjectives = ReadCount(inputStream);
            data.globalObjectives = new List<Objective>(numObjectives);
            for (int o = 0; o < numObjectives; o++) {
                Objective curObjective = null;
                DeSerialize_Campaign(inputStream, format_version, out curObjective);
                if (curObjective != null) {
                    data.globalObjectives.Add(curObjective);
                }
            }
        }
        // The barracks roster starts at version 3.
        if (format_version >= 3) {
            int numRosteredCharacters = ReadCount(inputStream);
            data.barracksRoster = new List<CharacterData>(numRosteredCharacters);
            for (int c = 0; c < numRosteredCharacters; c++) {
                CharacterData curCharData;
                DeSerialize(inputStream, out curCharData);
                if (curCharData != null) {
                    data.barracksRoster.Add(curCharData);
                }
            }
        }

        result_data = data;
    }

    #endregion

    #region Save format

    /// <summary>
    /// Current save version. Version 2 added the entities' topic lists and 3 added isEnabled.
    /// Version 4 added camera rotation and zoom, 5 nextSuggestedLocation, and 6 the incapacitation
    /// timer.
    /// </summary>
    const int SAVEDATA_FORMAT_VERSION = 6;

    /// <summary>
    /// Eight-byte marker written before the length prefix of a save file and compared byte for byte
    /// on load.
    /// </summary>
    static byte[] SAVEDATA_HEADER = new byte[] { 83, 65, 86, 69, 68, 65, 84, 65 };  // "SAVEDATA"

    /// <summary>
    /// Writes the header, the payload length and the raw payload. Exceptions are logged and
    /// swallowed, so a failed save gives the caller no signal.
    /// </summary>
    public static void SerializeSaveDataToFile(SaveData data, string filePath) {
        try {
            using (MemoryStream uncompressedStream = new MemoryStream()) {
                using (BinaryWriter outputStream = new BinaryWriter(uncompressedStream, System.Text.Encoding.UTF8)) {
                    Serialize(data, outputStream);
                    byte[] uncompressedData = uncompressedStream.ToArray();
                    using (MemoryStream fileBuffer = new MemoryStream()) {
                        using (BinaryWriter finalOutput = new BinaryWriter(fileBuffer, System.Text.Encoding.UTF8)) {
                            finalOutput.Write(SAVEDATA_HEADER, 0, 8);
                            finalOutput.Write(uncompressedData.Length);
                            finalOutput.Write(uncompressedData, 0, uncompressedData.Length);
                            finalOutput.Flush();
                            finalOutput.Close();
                            // Save files are not deflated. The payload
                            // follows the header and length verbatim, and the reader copies it
                            // back with a plain read. GetBuffer can append unused zero bytes,
                            // which the reader ignores because it reads exactly the stated length.
                            File.WriteAllBytes(filePath, fileBuffer.GetBuffer());
                        }
                    }
                }
            }
        } catch (Exception e) {
            Debug.LogError("Could not save game " + filePath);
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Returns null on any failure, without logging, in the same way as the character loader.
    /// </summary>
    public static SaveData DeSerializeSaveDataFromFile(string filePath) {
        try {
            byte[] fileData = File.ReadAllBytes(filePath);
            using (MemoryStream memoryStream = new MemoryStream(fileData)) {
                using (BinaryReader inputReader = new BinaryReader(memoryStream, System.Text.Encoding.UTF8)) {
                    byte[] header = inputReader.ReadBytes(8);
                    if (!header.SequenceEqual(SAVEDATA_HEADER)) {
                        throw new InvalidDataException("Wrong header");
                    }

                    int uncompressedDataLength = inputReader.ReadInt32();
                    // CheckRemaining rejects a negative or oversized stated length before the
                    // array is allocated. After it passes, Read fills the whole array, because a
                    // MemoryStream returns every requested byte when that many remain.
                    CheckRemaining(inputReader, uncompressedDataLength);
                    fileData = new byte[uncompressedDataLength];
                    inputReader.Read(fileData, 0, uncompressedDataLength);
                }
            }

            // Parsing starts on a separate reader over the copied payload, so the version is the
            // first value read.
            MemoryStream finalMemoryStream = new MemoryStream(fileData);
            BinaryReader inputStream = new BinaryReader(finalMemoryStream, System.Text.Encoding.UTF8);
            SaveData data = null;
            DeSerialize(inputStream, out data);

            return data;
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// The preview image is re-encoded on every save and written as a string, empty when there is
    /// no image. Next come the map id, the campaign and mission names, the server state, the
    /// entities, the selected-character mask and the camera position, rotation and zoom.
    /// </summary>
    static void Serialize(SaveData data, BinaryWriter outputStream) {
        outputStream.Write(SAVEDATA_FORMAT_VERSION);

        string serializedImage = string.Empty;
        if (data.image != null) {
            serializedImage = CompressionHelper.Compress(data.image.EncodeToPNG());
        }
        outputStream.Write(serializedImage != null ? serializedImage : string.Empty);

        // The map id is read back as an unsigned 64-bit value.
        outputStream.Write(data.mapSteamID);
        outputStream.Write(data.campaignName != null ? data.campaignName : string.Empty);
        outputStream.Write(data.missionName != null ? data.missionName : string.Empty);
        Serialize(data.serverData, outputStream);

        outputStream.Write(data.entityData.Count);
        for (int i = 0; i < data.entityData.Count; i++) {
            Serialize(data.entityData[i], outputStream);
        }
        outputStream.Write(data.selectedCharacterMask);
        // The camera position and rotation are written as separate floats rather than through the
        // Vector3Serializer and QuaternionSerializer overloads, and the reader builds Unity types
        // directly.
        outputStream.Write(data.cameraPosition.x);
        outputStream.Write(data.cameraPosition.y);
        outputStream.Write(data.cameraPosition.z);
        outputStream.Write(data.cameraRotation.x);
        outputStream.Write(data.cameraRotation.y);
        outputStream.Write(data.cameraRotation.z);
        outputStream.Write(data.cameraRotation.w);
        outputStream.Write(data.cameraZoom);
    }

    /// <summary>
    /// Writes round and time state, the campaign objective states, visited locations, the two
    /// squads, the wave-system progress and the players. The reader takes hourOfDay,
    /// roundTimeLeftCounter and roundTimeOutCounter as floats.
    /// </summary>
    static void Serialize(SavedServerData data, BinaryWriter outputStream) {
        outputStream.Write(data.roundCount);
        outputStream.Write(data.hourOfDay);
        outputStream.Write(data.squadSize);
        outputStream.Write((int)data.difficultyModifier);
        outputStream.Write(data.hostileFirePercent);
        outputStream.Write(data.instantDeath);
        outputStream.Write((int)data.currentState);
        outputStream.Write(data.roundTimeLeftCounter);
        outputStream.Write(data.roundTimeOutCounter);
        outputStream.Write(data.last_AI_ID);
        outputStream.Write(data.currentTerritoryIndex);
        outputStream.Write(data.playerWorldMapPosition.x);
        outputStream.Write(data.playerWorldMapPosition.y);
        outputStream.Write(data.campaignObjectiveStateStorage.Count);
        // Dictionary keys can never be null, so no empty-string substitution is needed. The count
        // written first equals the number of pairs that follow.
        foreach (string key in data.campaignObjectiveStateStorage.Keys) {
            outputStream.Write(key);
            outputStream.Write(data.campaignObjectiveStateStorage[key]);
        }
        outputStream.Write(data.visitedLocations.Count);
        for (int v = 0; v < data.visitedLocations.Count; v++) {
            outputStream.Write(data.visitedLocations[v]);
        }
        outputStream.Write(data.oldSquadMates.Count);
        for (int m = 0; m < data.oldSquadMates.Count; m++) {
            // Squad members are full character records, each with its own character version.
            Serialize(data.oldSquadMates[m], outputStream);
        }
        outputStream.Write(data.currentSquad.Count);
        for (int m = 0; m < data.currentSquad.Count; m++) {
            Serialize(data.currentSquad[m], outputStream);
        }

        outputStream.Write(data.waveSystemStates.Count);
        for (int w = 0; w < data.waveSystemStates.Count; w++) {
            // A wave system's saved state holds only its progress. For each entity it keeps just
            // the id and remaining count; the spawn settings stay in the map.
            WaveSystemSaveData wsd = data.waveSystemStates[w];
            outputStream.Write(wsd.active);
            outputStream.Write(wsd.currentWave);
            outputStream.Write(wsd.timer);
            outputStream.Write(wsd.startedSpawning);
            outputStream.Write(wsd.entities.Count);
            for (int e = 0; e < wsd.entities.Count; e++) {
                WaveEntityRef entity = wsd.entities[e];
                outputStream.Write(entity.entityID != null ? entity.entityID : string.Empty);
                outputStream.Write(entity.remaining);
            }
            outputStream.Write(wsd.spawnedEntities.Count);
            for (int e = 0; e < wsd.spawnedEntities.Count; e++) {
                // Spawned entity ids are written as ints, in list order.
                outputStream.Write(wsd.spawnedEntities[e]);
            }
        }

        outputStream.Write(data.players.Count);
        for (int i = 0; i < data.players.Count; i++) {
            // Players are written through the PlayerInfo overload, which turns a missing network
            // player into the id -1.
            Serialize(data.players[i], outputStream);
        }

        //version 5+
        outputStream.Write(data.nextSuggestedLocation);
    }

    /// <summary>
    /// charInfo is written only for units and loadedVehicleAmmo only for vehicles. The reader
    /// applies the same type tests, so the type must come before both of them.
    /// </summary>
    static void Serialize(EntitySaveData data, BinaryWriter outputStream) {
        outputStream.Write(data.entityID);
        outputStream.Write(data.assetID);
        outputStream.Write((int)data.type);
        outputStream.Write(data.ownerPlayer);
        outputStream.Write(data.charGMIndex);
        if (data.type == EntityType.Unit) {
            Serialize(data.charInfo, outputStream);
        }
        Serialize(data.position, outputStream);
        Serialize(data.rotation, outputStream);
        outputStream.Write(data.team);
        outputStream.Write(data.role);
        outputStream.Write(data.sceneEntity);
        // Single item references are written even when null, so the record keeps a fixed layout
        // around them.
        Serialize(data.itemRef, outputStream);
        outputStream.Write(data.state);
        outputStream.Write(data.locked);
        outputStream.Write(data.sneaking);
        outputStream.Write(data.crouching);
        outputStream.Write((int)data.activeHand);
        outputStream.Write(data.currentModeHand1);
        outputStream.Write(data.currentModeHand2);
        outputStream.Write((int)data.aimTargetHand1);
        outputStream.Write((int)data.aimTargetHand2);
        outputStream.Write(data.currentHP);
        outputStream.Write(data.currentVehicle);
        outputStream.Write(data.currentSeat);
        outputStream.Write(data.targetEntity);
        outputStream.Write(data.lastCarrierTeam);
        // A null behavior name is stored as empty and loads back as an empty string.
        outputStream.Write(data.namedAIBehavior != null ? data.namedAIBehavior : string.Empty);
        outputStream.Write(data.incapacitationTimer);
        outputStream.Write(data.itemRefs.Count);
        for (int i = 0; i < data.itemRefs.Count; i++) {
            Serialize(data.itemRefs[i], outputStream);
        }
        Serialize(data.loadedAmmoRef, outputStream);
        if (data.type == EntityType.Vehicle) {
            outputStream.Write(data.loadedVehicleAmmo.Count);
            for (int i = 0; i < data.loadedVehicleAmmo.Count; i++) {
                Serialize(data.loadedVehicleAmmo[i], outputStream);
            }
        }

        outputStream.Write(data.activeTopics.Count);
        for (int i = 0; i < data.activeTopics.Count; i++) {
            outputStream.Write(data.activeTopics[i]);
        }
        outputStream.Write(data.discussedTopics.Count);
        for (int i = 0; i < data.discussedTopics.Count; i++) {
            outputStream.Write(data.discussedTopics[i]);
        }

        // Version 3+
        outputStream.Write(data.isEnabled);
    }

    /// <summary>
    /// A player without a photonPlayer is stored with id -1, which the reader turns back into null.
    /// The Steam ID is stored as its raw 64-bit value.
    /// </summary>
    static void Serialize(PlayerInfo data, BinaryWriter outputStream) {
        outputStream.Write(data.photonPlayer == null ? -1 : data.photonPlayer.ID);
        outputStream.Write(data.playerID);
        outputStream.Write(data.steamID.m_SteamID);
        outputStream.Write(data.isBot);
        outputStream.Write(data.team);
        outputStream.Write(data.role);
        outputStream.Write(data.kills);
        outputStream.Write(data.assists);
        outputStream.Write(data.deaths);
        outputStream.Write(data.killsTotal);
        outputStream.Write(data.deathsTotal);
        outputStream.Write(data.score);
        outputStream.Write(data.cash);
        outputStream.Write(data.respawnTimer);
    }

    /// <summary>
    /// Reads a save of any version up to SAVEDATA_FORMAT_VERSION. result_data is created before the
    /// nested reads, but a failure throws out of the method, so the caller never gets a half-filled
    /// object.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, out SaveData result_data) {
        result_data = null;
        int format_version = inputStream.ReadInt32();
        if (format_version > SAVEDATA_FORMAT_VERSION) {
            throw new InvalidDataException("Unsupported format version!\nFile version: " + format_version + ", supported max version: " + SAVEDATA_FORMAT_VERSION);
        }

        result_data = new SaveData();

        // Minimap
        string serializedImage = inputStream.ReadString();
        if (serializedImage.Length > 0) {
            // The save preview texture is always created with the linear flag true. LoadImage then
            // resizes it from 4 by 4 to the decoded image.
            result_data.image = new Texture2D(4, 4, TextureFormat.RGB24, false, true);
            result_data.image.LoadImage(CompressionHelper.Decompress(serializedImage));
        }

        result_data.mapSteamID = inputStream.ReadUInt64();
        result_data.campaignName = inputStream.ReadString();
        result_data.missionName = inputStream.ReadString();
        SavedServerData serverData;
        // Server data receives the save version so its later fields can be gated.
        DeSerialize(inputStream, format_version, out serverData);
        result_data.serverData = serverData;

        int entityCount = ReadCount(inputStream);
        result_data.entityData = new List<EntitySaveData>(entityCount);
        for (int i = 0; i < entityCount; i++) {
            EntitySaveData data = null;
            DeSerialize(inputStream, format_version, out data);
            // DeSerialize(EntitySaveData) always creates an object, so every stored entity yields
            // a list entry.
            result_data.entityData.Add(data);
        }

        result_data.selectedCharacterMask = inputStream.ReadInt32();
        result_data.cameraPosition = new Vector3(inputStream.ReadSingle(), inputStream.ReadSingle(), inputStream.ReadSingle());
        // Camera rotation and zoom exist from version 4. Older saves get the identity rotation and
        // a zoom of 80.
        if (format_version >= 4) {
            result_data.cameraRotation = new Quaternion(inputStream.ReadSingle(), inputStream.ReadSingle(), inputStream.ReadSingle(), inputStream.ReadSingle());
            result_data.cameraZoom = inputStream.ReadSingle();
        } else {
            result_data.cameraRotation = Quaternion.identity;
            result_data.cameraZoom = 80;
        }
    }

    /// <summary>
    /// Reads the saved round, campaign and squad state. Only nextSuggestedLocation is gated, on
    /// version 5.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, int format_version, out SavedServerData result_data) {
        result_data = new SavedServerData();

        result_data.roundCount = inputStream.ReadInt32();
        // hourOfDay is a float here, unlike the int read for the map's recommended settings.
        result_data.hourOfDay = inputStream.ReadSingle();
        result_data.squadSize = inputStream.ReadInt32();
        result_data.difficultyModifier = (ServerConfig.DifficultyModifier)inputStream.ReadInt32();
        result_data.hostileFirePercent = inputStream.ReadInt32();
        result_data.instantDeath = inputStream.ReadBoolean();
        result_data.currentState = (GameState)inputStream.ReadInt32();
        result_data.roundTimeLeftCounter = inputStream.ReadSingle();
        result_data.roundTimeOutCounter = inputStream.ReadSingle();
        result_data.last_AI_ID = inputStream.ReadInt32();
        result_data.currentTerritoryIndex = inputStream.ReadInt32();
        Vector2 playerMapPosition = new Vector2();
        playerMapPosition.x = inputStream.ReadSingle();
        playerMapPosition.y = inputStream.ReadSingle();
        result_data.playerWorldMapPosition = playerMapPosition;
        int numCampaignObjectiveEntries = inputStream.ReadInt32();
        result_data.campaignObjectiveStateStorage = new Dictionary<string, int>();
        for (int i = 0; i < numCampaignObjectiveEntries;  i++) {
            string objID = inputStream.ReadString();
            int objState = inputStream.ReadInt32();
            // Add throws on a duplicate objective id, which a file written from a Dictionary does
            // not contain.
            result_data.campaignObjectiveStateStorage.Add(objID, objState);    
        }
        int numVisitedLocations = inputStream.ReadInt32();
        result_data.visitedLocations = new List<string>();
        for (int v = 0; v < numVisitedLocations; v++) {
            result_data.visitedLocations.Add(inputStream.ReadString());
        }
        // Old squad mates and the current squad are full character records, each checked against
        // the character version on its own.
        int numOldMates = ReadCount(inputStream);
        result_data.oldSquadMates = new List<CharacterData>(numOldMates);
            for (int m = 0; m < numOldMates; m++) {
                CharacterData data;
                DeSerialize(inputStream, out data);
                result_data.oldSquadMates.Add(data);
            }
        int numSquadMates = ReadCount(inputStream);
        result_data.currentSquad = new List<CharacterData>(numSquadMates);
            for (int m = 0; m < numSquadMates; m++) {
                CharacterData data;
                DeSerialize(inputStream, out data);
                result_data.currentSquad.Add(data);
            }

        int numWaveSystemStates = ReadCount(inputStream);
        result_data.waveSystemStates = new List<WaveSystemSaveData>(numWaveSystemStates);
        for (int w = 0; w < numWaveSystemStates; w++) {
            // Each wave-system state is added before its fields are read. The list order matches
            // the order in which the writer stored them.
            WaveSystemSaveData data = new WaveSystemSaveData();
            result_data.waveSystemStates.Add(data);
            data.active = inputStream.ReadBoolean();
            data.currentWave = inputStream.ReadInt32();
            data.timer = inputStream.ReadSingle();
            data.startedSpawning = inputStream.ReadBoolean();
            int numEntities = ReadCount(inputStream);
            data.entities = new List<WaveEntityRef>(numEntities);
            for (int e = 0; e < numEntities; e++) {
                WaveEntityRef entity = new WaveEntityRef();
                data.entities.Add(entity);
                entity.entityID = inputStream.ReadString();
                entity.remaining = inputStream.ReadInt32();
            }
            int numSpawnedEntities = ReadCount(inputStream);
            data.spawnedEntities = new List<int>(numSpawnedEntities);
            for (int e = 0; e < numSpawnedEntities; e++) {
                data.spawnedEntities.Add( inputStream.ReadInt32());
            }
        }

        int playerCount = ReadCount(inputStream);
        result_data.players = new List<PlayerInfo>(playerCount);
        for (int i = 0; i < playerCount; i++) {
            PlayerInfo data = null;
            // Players are read in stored order through the PlayerInfo reader.
            DeSerialize(inputStream, out data);
            result_data.players.Add(data);
        }
        // The suggested next location exists from version 5. Older saves leave it unassigned.
        if (format_version >= 5) {
            result_data.nextSuggestedLocation = inputStream.ReadString();
        }
    }

    /// <summary>
    /// Reads an entity record in write order. The type is read early because the unit and vehicle
    /// branches depend on it.
    /// </summary>
    static void DeSerialize(BinaryReader inputStream, int format_version, out EntitySaveData result_data) {
        result_data = new EntitySaveData();

        result_data.entityID = inputStream.ReadInt32();
        result_data.assetID = inputStream.ReadInt32();
        result_data.type = (EntityType)inputStream.ReadInt32();
        result_data.ownerPlayer = inputStream.ReadInt32();
        result_data.charGMIndex = inputStream.ReadInt32();
        // Only units carry a character record.
        if (result_data.type == EntityType.Unit) {
            DeSerialize(inputStream, out result_data.charInfo);
        }
        DeSerialize(inputStream, out result_data.position);
        DeSerialize(inputStream, out result_data.rotation);
        result_data.team = inputStream.ReadInt32();
        result_data.role = inputStream.ReadInt32();
        result_data.sceneEntity = inputStream.ReadBoolean();
        // Save files have always stored item amounts as floats, so legacyAmount is false for every
        // reference here, whatever the save version.
        DeSerialize(inputStream, false, out result_data.itemRef);
        result_data.state = inputStream.ReadBoolean();
        result_data.locked = inputStream.ReadBoolean();
        result_data.sneaking = inputStream.ReadBoolean();
        result_data.crouching = inputStream.ReadBoolean();
        result_data.activeHand = (InventorySlot)inputStream.ReadInt32();
        result_data.currentModeHand1 = inputStream.ReadInt32();
        result_data.currentModeHand2 = inputStream.ReadInt32();
        result_data.aimTargetHand1 = (Limb)inputStream.ReadInt32();
        result_data.aimTargetHand2 = (Limb)inputStream.ReadInt32();
        result_data.currentHP = inputStream.ReadSingle();
        result_data.currentVehicle = inputStream.ReadInt32();
        result_data.currentSeat = inputStream.ReadInt32();
        result_data.targetEntity = inputStream.ReadInt32();
        result_data.lastCarrierTeam = inputStream.ReadInt32();
        result_data.namedAIBehavior = inputStream.ReadString();
        // The incapacitation timer exists from version 6.
        if (format_version >= 6) {
            result_data.incapacitationTimer = inputStream.ReadSingle();
        }
        int itemRefCount = ReadCount(inputStream);
        result_data.itemRefs = new List<ItemRef>(itemRefCount);
        for (int i = 0; i < itemRefCount; i++) {
            ItemRef ref_item = null;
            DeSerialize(inputStream, false, out ref_item);
            result_data.itemRefs.Add(ref_item);
        }
        DeSerialize(inputStream, false, out result_data.loadedAmmoRef);
        // Only vehicles carry the extra ammo list.
        if (result_data.type == EntityType.Vehicle) {
            int ammoCount = ReadCount(inputStream);
            result_data.loadedVehicleAmmo = new List<ItemRef>(ammoCount);
            for (int i = 0; i < ammoCount; i++) {
                ItemRef ref_item = null;
                DeSerialize(inputStream, false, out ref_item);
                result_data.loadedVehicleAmmo.Add(ref_item);
            }
        }

        // Version 2+
        if (format_version >= 2) {
            // Topic lists exist from version 2. Older saves leave both lists unassigned.
            int numActiveTopics = ReadCount(inputStream);
            result_data.activeTopics = new List<string>(numActiveTopics);
            for (int i = 0; i < numActiveTopics; i++) {
                result_data.activeTopics.Add(inputStream.ReadString());
            }
            int numDiscussedTopics = ReadCount(inputStream);
            result_data.discussedTopics = new List<string>(numDiscussedTopics);
            for (int i = 0; i < numDiscussedTopics; i++) {
                result_data.discussedTopics.Add(inputStream.ReadString());
            }
        }

        // Version 3+
        if (format_version >= 3) {
            // The enabled flag exists from version 3.
            result_data.isEnabled = inputStream.ReadBoolean();
        }
    }

    static void DeSerialize(BinaryReader inputStream, out PlayerInfo result_data) {
        result_data = new PlayerInfo();
        int photonPlayerId = inputStream.ReadInt32();
        // An id of -1 restores a null photonPlayer. Any other id produces a new PhotonPlayer
        // carrying that id.
        result_data.photonPlayer = photonPlayerId == -1 ? null : new PhotonPlayer(true, photonPlayerId, "Test");
        result_data.playerID = inputStream.ReadInt32();
        // The raw 64-bit value is cast back to CSteamID.
        result_data.steamID = (CSteamID)inputStream.ReadUInt64();
        result_data.isBot = inputStream.ReadBoolean();
        result_data.team = inputStream.ReadInt32();
        result_data.role = inputStream.ReadInt32();
        result_data.kills = inputStream.ReadInt32();
        result_data.assists = inputStream.ReadInt32();
        result_data.deaths = inputStream.ReadInt32();
        result_data.killsTotal = inputStream.ReadInt32();
        result_data.deathsTotal = inputStream.ReadInt32();
        result_data.score = inputStream.ReadInt32();
        result_data.cash = inputStream.ReadSingle();
        result_data.respawnTimer = inputStream.ReadSingle();
    }

    #endregion
}
