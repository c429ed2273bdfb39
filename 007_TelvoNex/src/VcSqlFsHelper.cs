/*
 * Streams program version files between local disk and the database in 102400-byte chunks,
 * reporting progress and a final success flag through two events. ReadMediaFile rebuilds a local
 * file from chunks fetched by id, while WriteMediaFile creates a ProgramVersion row and appends
 * the file to it through a stored procedure inside one transaction. Both methods run synchronously
 * and check a shared cancel flag before each chunk; Cancel sets that flag and nothing clears it.
 * Exceptions are logged and reported as false rather than thrown.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using NSVCDAL;
namespace TelvoNex
{
    public class VcSqlFsHelper
    {
        /// <summary>
        /// Chunk size in bytes for both directions; ReadMediaFile's chunk count and offsets and
        /// WriteMediaFile's buffer all derive from it.
        /// </summary>
        private const int ChunkSize = 102400;
        /// <summary>
        /// Set only by Cancel and never reset, so it also stops any later transfer on this instance
        /// at its first chunk.
        /// </summary>
        private bool _cancelTransferProcess;
        public event CompleteVcSuccessHandler CompleteSuccessEvent;
        public event ProgressVcHandler ProgressEvent;
        private readonly SqlConnectionStringBuilder _connStringBuilder;

        public VcSqlFsHelper()
        {
            // Used only by WriteMediaFile's own SqlConnection; ReadMediaFile goes through
            // VcDbContext instead.
            _connStringBuilder = VcSqlHelper.GetConnectionBuilder();
            _cancelTransferProcess = false;
        }

        private void ReportComplete(bool success)
        {
            if (CompleteSuccessEvent != null)
                CompleteSuccessEvent(success);
        }

        /// <summary>
        /// Clamps before raising, so WriteMediaFile's overshoot on a final partial chunk, such as
        /// 150, is reported as 100.
        /// </summary>
        private void ReportProgress(int progress, string fileName)
        {
            if (ProgressEvent != null)
            {
                if (progress < 0) ProgressEvent(0, fileName);
                else if (progress > 100) ProgressEvent(100, fileName);
                else ProgressEvent(progress, fileName);
            }
        }

        public void ReadMediaFile(string filePath, int id)
        {
            string goodFile = string.Empty;
            try
            {
                ReportProgress(0, goodFile);
                // Deleting first matters because the stream below opens in Append mode and would
                // otherwise extend the old file.
                if (File.Exists(filePath))
                    File.Delete(filePath);
                var db = new VcDbContext(false);

                ProgramVersionsSize progVersion = db.ProgramVersionsSizes.FirstOrDefault(t => t.Id == id);

                // With no matching row nothing is written, yet completion is still reported as
                // true below.
                if (progVersion != null)
                {
                    // Ceiling division: a size of 250000 gives 2, and since 204800 < 250000 the
                    // count becomes 3; a null Size throws and ends as false.
                    long chunks = (progVersion.Size.Value / ChunkSize);
                    if (chunks*ChunkSize < progVersion.Size.Value)
                        chunks++;

                    using (var fs = new FileStream(filePath, FileMode.Append))
                    {

                        for (int i = 1; i <= chunks; i++)
                        {
                            if (_cancelTransferProcess)
                            {
                                // On cancel the partial file is closed and deleted before
                                // returning false.
                                ReportComplete(false);
                                fs.Close();
                                if (File.Exists(filePath))
                                    File.Delete(filePath);
                                return;
                            }
                            // Offsets are 1-based: chunk 1 starts at 1, chunk 2 at 102401.
                            int offset = ((i - 1) * ChunkSize) + 1;
                            var item = db.BrireViaPublisher_GetMediaChunk(id, offset, ChunkSize).FirstOrDefault();
                            fs.Write(item.ChunkData, 0, item.ChunkData.Length);
                            // With 3 chunks this reports 33, 66, then 100; the file name is always
                            // the empty goodFile.
                            ReportProgress((int)(i * 100 / chunks), goodFile);
                        }
                    }
                    ReportProgress(100, goodFile);
                }
                ReportComplete(true);
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "VcSqlFsHelper.ReadMediaFile()", "Klaida skaitant media", ex);
                ReportComplete(false);
            }
        }

        public void WriteMediaFile(string fileName, bool isFull, string version, string fileToUploadPath)
        {
            try
            {
                ReportProgress(0, fileName);

                var db = new VcDbContext(false);

                // Saved first with empty content so entity.Id exists for every append call below.
                var entity = new ProgramVersion()
                {
                    GUID = Guid.NewGuid(),
                    FileName = fileName,
                    IsFull = isFull,
                    VersionNr = version,
                    DateReleased = DateTime.Now,
                    FileContent = new byte[0],
                    TmpData = new byte[0],
                };

                db.ProgramVersions.Add(entity);
                db.SaveChanges();

                // The row insert above is outside this connection's transaction, so the cancel and
                // failure paths remove that row separately.
                using (var cn = new SqlConnection(_connStringBuilder.ToString()))
                {
                    try
                    {
                        cn.Open();

                        var cmd = new SqlCommand
                        {
                            Connection = cn,
                            CommandType = CommandType.StoredProcedure,
                            CommandText = "BrireViaPublisher_AppendMediaBytes"
                        };

                        cmd.Parameters.Add("@ID", SqlDbType.Int);
                        cmd.Parameters.Add("@Data", SqlDbType.VarBinary);

                        // All appends share one transaction, committed only after the last chunk.
                        var tran = cn.BeginTransaction(IsolationLevel.ReadCommitted);
                        cmd.Transaction = tran;

                        int nRet;
                        using (var fs = File.OpenRead(fileToUploadPath))
                        {

                            byte[] data = new byte[ChunkSize];
                            long fileSize = (fs.Length);
                            // Floor division, at least 1: a 250000-byte file gives 2 here but is
                            // read in 3 pieces, so the last progress value exceeds 100 and is
                            // clamped.
                            long chunks = fileSize / ChunkSize;
                            if (chunks == 0) chunks = 1;
                            int idx = 1;
                            // An empty file reads 0 bytes at once, so no append runs, the empty
                            // transaction commits and success is reported.
                            while ((nRet = fs.Read(data, 0, data.Length)) > 0)
                            {
                                if (_cancelTransferProcess)
                                {
                                    ReportComplete(false);
                                    tran.Rollback();

                                    db.ProgramVersions.Remove(entity);
                                    db.SaveChanges();

                                    return;
                                }
                                // The final short read is trimmed to nRet bytes so leftover bytes
                                // from the previous chunk in the buffer are not appended.
                                if (nRet == data.Length)
                                {
                                    cmd.Parameters["@ID"].Value = entity.Id;
                                    cmd.Parameters["@Data"].Value = (SqlBinary)data;
                                }
                                else
                                {
                                    cmd.Parameters["@ID"].Value = entity.Id;
                                    cmd.Parameters["@Data"].Value = (SqlBinary)data.Take(nRet).ToArray();
                                }

                                cmd.ExecuteNonQuery();
                                ReportProgress((int)(idx * 100 / chunks), fileName);
                                idx++;
                            }
                        }

                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Closing rolls the appends back and frees the row, which is then removed
                        // too, so a failed upload leaves no empty version.
                        cn.Close();
                        try
                        {
                            db.ProgramVersions.Remove(entity);
                            db.SaveChanges();
                        }
                        catch
                        {
                            //Ignored
                        }
                        Log.WriteLog(LogLevel.Error, "SqlVcFsHelper.WriteMediaFile()", "Klaida irasinejant media.", ex);
                        ReportComplete(false);
                        return;
                    }
                }
                // Reached only after a commit; the cancel and failure paths return before it.
                db.BrireViaPublisher_AfterUploadMedia(entity.Id);

                ReportComplete(true);
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner block, such as inserting the row or the
                // after-upload call.
                Log.WriteLog(LogLevel.Error, "SqlVcFsHelper.WriteMediaFile()", "Klaida irasinejant media", ex);
                ReportComplete(false);
            }
        }

        /// <summary>
        /// Only sets the flag; a running transfer notices it at its next chunk check, so it must be
        /// called from another thread.
        /// </summary>
        public void Cancel()
        {
            Log.WriteLog(LogLevel.Info, "SqlVcFsHelper.Cancel()", "Atsauktas media gavimas/siuntimas.", null);
            _cancelTransferProcess = true;
        }
    }
}
