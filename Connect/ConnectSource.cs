/*
 * Folds the transfers of one source into a single ConnectEvent carrying progress, state and a
 * status message, and decides when that event has changed enough to report. Callers record
 * per-transfer byte counts and statuses through UpdateTransfer, then call UpdateEvent, which
 * recomputes the event and returns true when it should be sent. The optional timer also calls
 * UpdateEvent every maximum interval, so both methods lock on the instance and share the throttle
 * baselines (last progress, last update time, last byte total). A JSON converter maps SourceType
 * values to and from their Description strings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Connect;
using Newtonsoft.Json.Converters;
using Utilities.Enums;
using Utilities.Collection;
using Utilities.Timers;
using System.Timers;
using System.Runtime.CompilerServices;

namespace Connect
{
    public class ConnectSource
    {
        /// <summary>
        /// Smallest rise in progress, as a fraction from 0 to 1, that counts as worth reporting; 0
        /// makes any progress reportable.
        /// </summary>
        private double m_ProgressInterval;
        /// <summary>
        /// Progress at the last reported update, the baseline for the m_ProgressInterval check.
        /// </summary>
        private double m_LastUpdatedProgress;
        /// <summary>
        /// Byte total at the last reported update; any change in it forces a report.
        /// </summary>
        private long m_BytesToProcess;

        /// <summary>
        /// Seconds that must pass between progress-driven reports; 0 removes the wait.
        /// </summary>
        private int m_MinUpdateInterval;
        /// <summary>
        /// Seconds after which a report is forced; it is also the timer period, and 0 means no
        /// timer is created.
        /// </summary>
        private int m_MaxUpdateInterval;
        private DateTime m_LastUpdateTime;
        private Timer m_UpdateTimer;
        /// <summary>
        /// Raised on every timer tick after UpdateEvent runs, whether or not UpdateEvent found a
        /// change.
        /// </summary>
        public event EventHandler MaximumUpdateIntervalElapsed;

        [JsonProperty("id")]
        public String Id { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("type"), JsonConverter(typeof(EnumToEnumDescriptionConverter))]
        public SourceType SourceType { get; set; }

        [JsonProperty("state")]
        public SourceState State { get; set; }

        [JsonProperty("sort_index")]
        public int SortIndex { get; set; }

        [JsonIgnore]
        public List<ConnectTransfer> Transfers { get; set; }

        [JsonIgnore]
        public ConnectEvent ConnectEvent { get; set; }

        /// <summary>
        /// True until the source has been given a non-empty Id.
        /// </summary>
        [JsonIgnore]
        public bool Pending
        {
            get
            {
                return string.IsNullOrEmpty(this.Id);
            }
        }

        [JsonIgnore]
        public int RetryCounter{ get; set; }

        /// <summary>
        /// Leaves Transfers null, creates no timer and keeps all intervals at 0; State holds the
        /// enum default, INACTIVE.
        /// </summary>
        public ConnectSource()
        {
        }

        public ConnectSource( int progressInterval, int minUpdateInterval, int maxUpdateInterval )
        {
            this.State = SourceState.ACTIVE;

            // The interval arrives as a percentage, so 5 becomes 0.05.
            this.m_ProgressInterval = progressInterval / 100.0;
            m_MinUpdateInterval     = minUpdateInterval;
            m_MaxUpdateInterval     = maxUpdateInterval;

            this.Transfers = new List<ConnectTransfer>();
            if( this.m_MaxUpdateInterval > 0 )
            {
                // The timer takes milliseconds, so 30 seconds becomes 30000.
                this.m_UpdateTimer         = new Timer{ Interval = ( this.m_MaxUpdateInterval * 1000 ) };
                this.m_UpdateTimer.Elapsed += M_UpdateTimer_Elapsed;
                this.m_UpdateTimer.Start();
            }
        }

        private void M_UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.UpdateEvent();
            this.MaximumUpdateIntervalElapsed?.Invoke(this, new EventArgs());
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateTransfer(Guid transferId, bool checkpoint, long bytesPreProcessed, long bytesProcessed, long bytesToProcess, TransferStatus status, bool canceledByUser)
        {
            // Transfers are matched by Id; if an Id appeared twice, only the first entry would be
            // updated.
            var transfer = this.Transfers.FirstOrDefault(t => t.Id.Equals(transferId));
            
            if (transfer != null)
            {
                transfer.Checkpoint = checkpoint;
                transfer.BytesPreProcessed = bytesPreProcessed;
                transfer.BytesToProcess = bytesToProcess;
                transfer.BytesProcessed = bytesProcessed;
                transfer.Status = status;
                transfer.CanceledByUser = canceledByUser;
            }
            else
            {
                // The ConnectTransfer constructor takes bytesToProcess before bytesProcessed, the
                // reverse of this method's parameters.
                transfer = new ConnectTransfer(transferId, checkpoint, bytesPreProcessed, bytesToProcess, bytesProcessed, status, canceledByUser);
                this.Transfers.Add(transfer);

                // UpdateEvent stops the timer once the event reaches a final state, so a newly
                // added transfer restarts it.
                if (this.m_UpdateTimer != null && !this.m_UpdateTimer.Enabled)
                {
                    this.m_UpdateTimer.Start();
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool UpdateEvent()
        {
            // A newly created event is always reported.
            bool updateEvent = false;

            long bytesToProcess = 0;

            if (this.ConnectEvent == null)
            {
                updateEvent = true;
                this.ConnectEvent = new ConnectEvent(this.Id, this.Name);
            }

            // Kept so a state change can be detected after the state is recomputed.
            EventState eventState = this.ConnectEvent.State;

            if (this.Transfers.Count > 0)
            {
                // Transfers canceled by the user drop out of both the total and the processed
                // sums.
                bytesToProcess = this.Transfers.Where(transfer => !transfer.CanceledByUser).Select(transfer => transfer.BytesToProcess).Sum();

                // The first transfer's Checkpoint flag picks the formula for all transfers.
                if (this.Transfers[0].Checkpoint)
                {
                    if (bytesToProcess > 0)
                    {
                        // Pre-processing counts as the first half of the work: with 1000 bytes to
                        // process, 1000 pre-processed and 400 processed, progress is 1400 / 2000 =
                        // 0.7.
                        this.ConnectEvent.Progress = Math.Round((double)this.Transfers.Where(transfer => !transfer.CanceledByUser).Select(transfer => transfer.BytesProcessed + transfer.BytesPreProcessed).Sum() / ( bytesToProcess * 2 ), 2);
                    }
                    else
                    {
                        this.ConnectEvent.Progress = 0;
                    }
                }
                else
                {
                    if (bytesToProcess > 0)
                    {
                        this.ConnectEvent.Progress = Math.Round((double)this.Transfers.Where(transfer => !transfer.CanceledByUser).Select(transfer => transfer.BytesProcessed).Sum() / bytesToProcess, 2);
                    }
                    else
                    {
                        this.ConnectEvent.Progress = 0;
                    }
                }

                // Taken before final states force progress to 1, so the message shows the computed
                // percentage.
                int progress = Convert.ToInt32(this.ConnectEvent.Progress * 100);

                // Checks run in priority order: running work wins, tinted by any failure, warning
                // or cancel the user did not ask for; then indexing, queued and final outcomes. If
                // no branch matches, such as a single STARTED transfer, the previous state is
                // kept.
                if (this.Transfers.Any(transfer => transfer.Status.In(TransferStatus.CANCELING, TransferStatus.FINISHING, TransferStatus.PAUSED, TransferStatus.PROCESSING)))
                {
                    if (this.Transfers.Any(transfer => transfer.Status == TransferStatus.FAILED))
                    {
                        this.ConnectEvent.State = EventState.COPYING_FAILED;
                    }
                    else if (this.Transfers.Any(transfer => transfer.Status == TransferStatus.COMPLETED_WITH_WARNINGS))
                    {
                        this.ConnectEvent.State = EventState.COPYING_WARNINGS;
                    }
                    else if (this.Transfers.Any(transfer => transfer.Status == TransferStatus.CANCELED && !transfer.CanceledByUser))
                    {
                        this.ConnectEvent.State = EventState.COPYING_CANCELED;
                    }
                    else
                    {
                        this.ConnectEvent.State = EventState.COPYING;
                    }
                }
                else if (this.Transfers.Any(transfer => transfer.Status == TransferStatus.INDEXING))
                {
                    this.ConnectEvent.State = EventState.PREPARING;
                }
                else if (this.Transfers.Any(transfer => transfer.Status == TransferStatus.QUEUED))
                {
                    this.ConnectEvent.State = EventState.QUEUED;
                }
                else if (this.Transfers.Any(transfer => transfer.Status == TransferStatus.FAILED))
                {
                    this.ConnectEvent.State = EventState.FAILED;
                }
                else if (this.Transfers.Any(transfer => transfer.Status == TransferStatus.COMPLETED_WITH_WARNINGS))
                {
                    this.ConnectEvent.State = EventState.WARNINGS;
                }
                else if (this.Transfers.Any(transfer => transfer.Status == TransferStatus.CANCELED && !transfer.CanceledByUser))
                {
                    this.ConnectEvent.State = EventState.CANCELED;
                }
                else if (this.Transfers.All(transfer => transfer.Status == TransferStatus.SUCCEEDED))
                {
                    this.ConnectEvent.State = EventState.COMPLETED;
                }
                else if (this.Transfers.All(transfer => transfer.Status == TransferStatus.CANCELED && transfer.CanceledByUser))
                {
                    this.ConnectEvent.State = EventState.CANCELED;
                }
                else if (this.Transfers.All(transfer => transfer.Status == TransferStatus.SUCCEEDED || ( transfer.Status == TransferStatus.CANCELED && transfer.CanceledByUser)))
                {
                    if (this.Transfers.Where(transfer => transfer.Status == TransferStatus.SUCCEEDED).Count() > 0)
                    {
                        this.ConnectEvent.State = EventState.COMPLETED;
                    }
                }

                // Final outcomes always read as fully done.
                if (new[] { EventState.COMPLETED, EventState.WARNINGS, EventState.FAILED, EventState.CANCELED }.Contains(this.ConnectEvent.State))
                {
                    this.ConnectEvent.Progress = 1;
                }

                this.ConnectEvent.SendAsPushNotification = this.ConnectEvent.State.In(EventState.COMPLETED, EventState.WARNINGS, EventState.FAILED, EventState.CANCELED);

                // Unlike the state checks above, STARTED counts here as transferring.
                if ( Transfers.Any( transfer => transfer.Status.In(TransferStatus.CANCELING, TransferStatus.FINISHING, TransferStatus.PAUSED, TransferStatus.PROCESSING, TransferStatus.STARTED ) ) )
                {
                    this.ConnectEvent.Message = string.Format("Transferring {0}%", progress);
                }
                else if (Transfers.Any(transfer => transfer.Status == TransferStatus.INDEXING))
                {
                    this.ConnectEvent.Message = "Preparing" + (progress == 0 ? "..." : string.Format(" {0}%", progress));
                }
                else if (Transfers.Any(transfer => transfer.Status == TransferStatus.QUEUED))
                {
                    this.ConnectEvent.Message = "Queued";
                }
                else if (Transfers.All(transfer => transfer.Status == TransferStatus.SUCCEEDED))
                {
                    this.ConnectEvent.Message = "Completed";
                }
                else if (Transfers.Any(transfer => transfer.Status == TransferStatus.FAILED || transfer.Status == TransferStatus.COMPLETED_WITH_WARNINGS || (transfer.Status == TransferStatus.CANCELED && !transfer.CanceledByUser)))
                {
                    this.ConnectEvent.Message = "Completed with issues";
                }
                else if (this.Transfers.All(transfer => transfer.Status == TransferStatus.SUCCEEDED || (transfer.Status == TransferStatus.CANCELED && transfer.CanceledByUser)))
                {
                    if (this.Transfers.Where(transfer => transfer.Status == TransferStatus.SUCCEEDED).Count() > 0)
                    {
                        this.ConnectEvent.Message = "Completed";
                    }
                    else
                    {
                        this.ConnectEvent.Message = "Canceled";
                    }
                }
                else
                {
                    this.ConnectEvent.Message = "Canceled";
                }

                // Reports when the state changed, when progress rose by more than the interval
                // after the minimum wait, when the maximum wait passed, or when the byte total
                // changed. Example: interval 0.05, last 0.30, now 0.36, minimum 2 s, last report 3
                // s ago gives true.
                updateEvent |= eventState != this.ConnectEvent.State;
                updateEvent |= ((this.ConnectEvent.Progress - this.m_LastUpdatedProgress > this.m_ProgressInterval || this.m_ProgressInterval == 0) && ((DateTime.UtcNow - this.m_LastUpdateTime).TotalSeconds > m_MinUpdateInterval || m_MinUpdateInterval == 0));
                updateEvent |= ((DateTime.UtcNow - this.m_LastUpdateTime).TotalSeconds > m_MaxUpdateInterval && m_MaxUpdateInterval != 0);
                updateEvent |= this.m_BytesToProcess != bytesToProcess;

            }

            if (updateEvent)
            {
                // Resets the timer and the baselines only when a report is made, so unreported
                // small changes add up toward the next threshold.
                this.m_UpdateTimer?.Reset();

                this.m_BytesToProcess = bytesToProcess;
                this.m_LastUpdatedProgress = this.ConnectEvent.Progress;
                this.m_LastUpdateTime = DateTime.UtcNow;
            }

            // No periodic ticks are needed once the event is final.
            if (new[] { EventState.COMPLETED, EventState.WARNINGS, EventState.FAILED, EventState.CANCELED }.Contains(this.ConnectEvent.State))
            {
                this.m_UpdateTimer?.Stop();
            }

            return updateEvent;
        }
    }

    /// <summary>
    /// A JSON.NET StringEnumConverter that uses the DescriptionAttribute on enum values as JSON value.
    /// </summary>
    public class EnumToEnumDescriptionConverter : StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Handles only SourceType, whatever objectType is: the first value whose description
            // matches case-insensitively wins, so "Win_Internal" reads back as UNKNOWN, and an
            // unmatched string yields null.
            string value = reader.Value as string;
            foreach (string name in Enum.GetNames(typeof(SourceType)))
            {
                SourceType sourceType = (SourceType)Enum.Parse(typeof(SourceType), name);
                if (string.Equals(sourceType.GetEnumDescription(), value, StringComparison.InvariantCultureIgnoreCase))
                    return sourceType;
            }

            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var type = value.GetType();
            if (!type.IsEnum)
                throw new InvalidOperationException("Only type Enum is supported");

            // Finds the field named after the value and writes its Description, or the plain name
            // if it has none.
            var fields = type.GetFields();
            foreach (var field in fields)
            {
                if (field.Name == value.ToString())
                {
                    var attribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                    writer.WriteValue(attribute != null ? attribute.Description : field.Name);
                    return;
                }
            }

            throw new ArgumentException("Enum not found");
        }
    }
}
