/*
 * Sends a sequence of values to an async callback in batches of up to 1000 SqlDataRecords,
 * converting each value only as the callback enumerates its batch. The outer loop and its local
 * iterator share one source enumerator, the batch counter and the done flag, so each batch must be
 * read before the next one is built. An empty batch skips the callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.SqlServer.Server;

namespace Privobex.BuildMaster.Data
{
    public sealed class TableValueInputHelper<TValue>
    {
        private readonly Func<IEnumerable<SqlDataRecord>, Task> storedProc;
        private readonly Func<TValue, SqlDataRecord> getDataRecord;
        public TableValueInputHelper(Func<IEnumerable<SqlDataRecord>, Task> storedProc, Func<TValue, SqlDataRecord> getDataRecord)
        {
            this.storedProc = storedProc;
            this.getDataRecord = getDataRecord;
        }

        public Task InvokeAsync(IEnumerable<TValue> source) => this.InvokeAsync(source, null);
        public async Task InvokeAsync(IEnumerable<TValue> source, Action<int> reportProgress)
        {
            int done = 0;

            using (var logEnum = source.GetEnumerator())
            {
                int currentBatchCount = 0;
                bool doneWithLogs = false;

                while (!doneWithLogs)
                {
                    // The reset is required because the iterator stops at 1000 using this shared
                    // counter; without it every later batch would be empty, the done flag would
                    // never be set and the loop would not end.
                    currentBatchCount = 0;
                    var innerList = this.MakeSureFirstReturnsNull(GetIEnumerableNotOverBatchSize());
                    if (innerList != null)
                        await this.storedProc(innerList).ConfigureAwait(false);
                    done += currentBatchCount;

                    // Gets the running total: for 2000 values it reports 1000, 2000, then 2000
                    // again from the empty final pass that detects the end.
                    reportProgress?.Invoke(done);
                }

                IEnumerable<SqlDataRecord> GetIEnumerableNotOverBatchSize()
                {
                    // Checked before MoveNext, so the 1001st value stays in the source for the
                    // next batch.
                    while (currentBatchCount < 1000)
                    {
                        if (logEnum.MoveNext())
                        {
                            var c = logEnum.Current;
                            var record = this.getDataRecord(c);
                            currentBatchCount++;
                            yield return record;
                        }
                        else
                        {
                            doneWithLogs = true;
                            yield break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pulls the first record eagerly; an empty batch gives null after disposing its
        /// enumerator, otherwise the wrapper replays that record first.
        /// </summary>
        private IEnumerable<SqlDataRecord> MakeSureFirstReturnsNull(IEnumerable<SqlDataRecord> sqlDataRecordEnumerable)
        {
            var recordEnumerator = sqlDataRecordEnumerable.GetEnumerator();
            bool hasFirstValue = recordEnumerator.MoveNext();
            if (!hasFirstValue)
            {
                recordEnumerator.Dispose();
                return null;
            }
            else
            {
                return this.ContinueFromCurrent(recordEnumerator);
            }
        }

        // we don't want null if we're going to return we need the helper method
        private IEnumerable<SqlDataRecord> ContinueFromCurrent(IEnumerator<SqlDataRecord> wrapped)
        {
            try
            {
                yield return wrapped.Current;

                while (wrapped.MoveNext())
                {
                    yield return wrapped.Current;
                }

            }
            finally
            {
                wrapped.Dispose();
            }
        }

    }
}
