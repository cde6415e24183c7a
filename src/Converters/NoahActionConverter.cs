/*
 * Converts between stored actions and the suite's data sets. ParseAction reads an action's public
 * data by its data type code. XML types go through DataSetConverter.LoadFromXML, converted first
 * to a format the module supports. Vo and other-measurement tinnitus data are read only when the
 * action's vendor matches the helper's. PopulateAction works in the other direction: it serializes
 * a session into the action's public data, validates it and stamps ActionGroup, and for a nonzero
 * format it also stores a backup in private data. ConvertSaveAction returns a converted copy when
 * a preferred format applies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.Tinnitus;
using Common.Data.Vo;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Himsa.Noah.Modules;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Noah.Common;
using Noah.Enums;
using NoahData;
using ToolsClr;
using Action = Himsa.Noah.Modules.Action;
using DataSetConverter = NoahData.DataSetConverter;

namespace Noah.Converters;

public static class NoahActionConverter
{
    public static IEnumerable<IDataSet> ParseAction(Action noahAction, NoahHelper noahHelper)
    {
        // Returns null when the action or its public data is null, so LoadFromXML receives null in
        // that case.
        XElement _LoadActionXml(Action action)
        {
            byte[] data = action?.GetPublicData();
            if (data == null)
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream(data))
            {
                return XElement.Load(stream);
            }
        }

        XElement _LoadModuleXml(ModuleId moduleId)
        {
            Action dataAction = noahAction;
            // When the action's format is not one the module supports, it is converted to the
            // module's format before parsing.
            if (!moduleId.SupportedNoahFormats().Contains(noahAction.DataType.Format))
            {
                dataAction = noahAction.ConvertData(moduleId.ToNoahFormat(false));
            }

            return _LoadActionXml(dataAction);
        }

        switch ((NoahDataTypeCode)noahAction.DataType.Code)
        {
            case NoahDataTypeCode.Audiogram:
                return DataSetConverter.LoadFromXML(_LoadModuleXml(ModuleId.Startup));
            case NoahDataTypeCode.Tinnitus:
                // Tinnitus data is parsed as stored, with no format conversion.
                return DataSetConverter.LoadFromXML(_LoadActionXml(noahAction));
            case NoahDataTypeCode.ImpLeft:
            case NoahDataTypeCode.ImpRight:
                return DataSetConverter.LoadFromXML(_LoadModuleXml(ModuleId.Tympanometry));
            case NoahDataTypeCode.RealEarLeft:
            case NoahDataTypeCode.RealEarRight:
                return DataSetConverter.LoadFromXML(_LoadModuleXml(ModuleId.RealEar));
            case NoahDataTypeCode.HitLeft:
            case NoahDataTypeCode.HitRight:
                return DataSetConverter.LoadFromXML(_LoadModuleXml(ModuleId.Speechtest));
            case NoahDataTypeCode.VoLeft:
            case NoahDataTypeCode.VoRight:
                // Vo data is JSON only for this vendor's own modules; other vendors fall through
                // to break and return null.
                if (noahHelper.IsVendorEqual(noahAction.ModuleId))
                {
                    VoDataSet vo = new VoDataSet();

                    using (StreamReader reader = StreamHelper.CreateStreamReader(new MemoryStream(noahAction.GetPublicData()), false, 1024))
                    {
                        JsonTools.Load(vo, reader, JsonTools.DefaultSerializer(extraConverters: new JsonConverter[] { new JpegConverter(), new StringEnumConverter() }));
                        // TestId is forced to Hint after loading, whatever the JSON held.
                        vo.TestId = TestId.Hint;
                    }
                    return new List<IDataSet>() { vo };
                }
                break;

            case NoahDataTypeCode.OtherMeasurementRight:
                if (noahHelper.IsVendorEqual(noahAction.ModuleId))
                {
                    if (noahHelper.IsAvant(noahAction.ModuleId))
                    {
                        IDictionary<string, byte[]> data = AvantDataWrapper.FromForeignData(noahAction.GetPublicData());
                        // Only the first dictionary entry is checked; for example, a first key of
                        // "Tinnitus" contains "Tin", so the first value becomes LegacyData.
                        if (data!=null && (data.Keys.FirstOrDefault()?.IndexOf("Tin") ?? -1) != -1)
                        {
                            return new List<IDataSet>() { new TinnitusDataSet() { LegacyData = data.Values.FirstOrDefault() } };
                        }
                    }
                    else if (noahAction.DataType.FormatExt == 0)
                    {
                        return new List<IDataSet>() { new TinnitusDataSet() { LegacyData = noahAction.GetPublicData() } };
                    }
                }
                break;
        }
        // Unmatched codes and failed vendor checks return null, not an empty sequence.
        return null;
    }
    internal static void PopulateAction(NoahSession session, Action action)
    {

        Stream sessionXmlStream = null;
        XElement xml = null;
        switch (session.ModuleId)
        {
            case ModuleId.Vo:
                // An empty Vo session writes nothing, and the action's public data stays as it
                // was.
                if (session.Any())
                {
                    sessionXmlStream = new MemoryStream();
                    // leaveOpen is true, so the memory stream outlives the writer and can be read
                    // below.
                    using (StreamWriter streamWriter = new StreamWriter(sessionXmlStream, System.Text.Encoding.UTF8, 8192, true))
                    {
                        JsonTools.Save(session.DataSets.FirstOrDefault(), streamWriter, JsonTools.DefaultSerializer(extraConverters: new JsonConverter[] { new JpegConverter(), new StringEnumConverter() }));
                        streamWriter.Flush();
                    }
                }

                break;
            
            case ModuleId.Tinnitus:
                if (session.FirstOrDefault() is TinnitusDataSet ds && ds.LegacyData != null)
                {
                    sessionXmlStream = new MemoryStream();
                    sessionXmlStream.Write(ds.LegacyData, 0, ds.LegacyData.Length);
                    // FormatExt 0 is the value ParseAction requires to read non-Avant legacy
                    // tinnitus bytes back.
                    action.DataType.FormatExt = 0;
                }
                break;

            default:
                // The xml output is kept only so that errors below can log it.
                sessionXmlStream = DataSetConverter.ConvertToXML(session, out xml, action.DataType.Format);
                break;
        }

        if (sessionXmlStream != null)
        {
            try
            {
                // Position is reset because writing left the stream at its end; the whole stream
                // is copied into the action's public data.
                byte[] buff = new byte[sessionXmlStream.Length];
                sessionXmlStream.Position = 0;
                sessionXmlStream.Read(buff, 0, (int)sessionXmlStream.Length);
                sessionXmlStream.Dispose();

                action.SetPublicData(buff);
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Noah", e.ToString(), xml?.ToString());
                throw;
            }

            try
            {
                // Validation failures are logged but not rethrown, so the action keeps the data
                // just written.
                action.ValidateData();
            }
            catch (Exception e)
            {
                ErrorLogger.Log(ErrorLogger.TimedName("NoahValidation"), e.Message, xml?.ToString());
            }

        }
        // ActionGroup is stamped with the current time on every call, even when no public data was
        // written.
        action.ActionGroup = DateTime.Now;

        // Format 0 stops here, so no private backup is written.
        if (action.DataType.Format == 0)
        {
            return;
        }

        try
        {
            using (var stream = new MemoryStream())
            {
                sessionXmlStream = stream;
                // The session backup goes into a fresh stream and is copied into
                // PrivateData.SessionData; the whole PrivateData record is then stored as the
                // action's private data.
                session.SaveBackup(sessionXmlStream, true);
                session.PrivateData.SessionData = new byte[sessionXmlStream.Length];
                sessionXmlStream.Position = 0;
                sessionXmlStream.Read(session.PrivateData.SessionData, 0, (int)sessionXmlStream.Length);
                action.SetPrivateData(session.PrivateData.Data);
            }

        }
        catch (Exception e)
        {
            ErrorLogger.Log("Noah", e.ToString());
            throw;
        }

    }

    /// <summary>
    /// Returns a converted copy only when a preferred format exists for the module, differs from
    /// the action's format and is not among the module's supported formats; otherwise, or when
    /// conversion throws, it returns null.
    /// </summary>
    public static Action ConvertSaveAction(ModuleId moduleId, Action action)
    {
        // A null PreferredDataFormats map yields false through ?? and so returns null.
        if (DataSetConverter.PreferredDataFormats?.TryGetValue(moduleId, out var code) ?? false)
        {
            if (action.DataType.Format != code && !moduleId.SupportedNoahFormats().Contains(code))
            {
                try
                {
                    return action.ConvertData(code);
                }
                catch
                {
                }
            }
        }
        return null;
    }
}
