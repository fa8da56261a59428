/*
 * An abstract base class for a versioned database. Subclasses supply opening and closing, schema
 * loading, version storage and the list of available schema updates. Open and Close call their
 * abstract hooks first and raise Opened or Closed after them. Update starts at the stored schema
 * version, or at 1.0 when none is stored, and applies each step in order: it loads the step's
 * schema, runs the step's optional finalizer, then records the step's post-update version. It
 * stops at a requested target version or at the last step. A failed step disposes the database
 * before a wrapped exception is thrown.
 */
using System;
using System.Collections.Generic;

using SELVEREN.Common.Data.Schema;
using SELVEREN.Common.Data.SqlCe;
using SELVEREN.Common.Data.SqlCe.Exceptions;



namespace SELVEREN.Common.Data
{
	public abstract class Database : Disposable
	{
		public virtual IKeyValueStore KeyValueStore { get; protected set; }

		public event EventHandler Closed;
		public event EventHandler Opened;
		public event EventHandler<EventArgs> RecordDeleted;
		public event EventHandler<EventArgs> RecordUpdated;
		public event EventHandler<EventArgs> UpgradeCompleted;


		public bool CanUpdate()
		{
			// The path is empty when no step applies to the current version, and also when the
			// subclass returns a null update list, so both cases give false.
			return GetUpdatePath().Count > 0;
		}

		public virtual void Close()
		{
			CloseDatabase();
			RaiseClosed();
		}

		public abstract void Compact();

		public abstract void ExecuteInTransaction(Action action);


		public ProjectVersionInfo GetProjectVersionInfo()
		{
			return new ProjectVersionInfo
				   {
					   ProjectVersion = GetSchemaVersion(),
					   ProvisionedVersion = GetProvisionedSchemaVersion()
				   };
		}

		public abstract SchemaVersion GetProvisionedSchemaVersion();

		public abstract SchemaVersion GetSchemaVersion();

		public abstract bool HasTable(string tableName);

		public abstract void LoadSchema(IList<string> schemaSqlQueries);

		public void Open()
		{
			OpenDatabase();
			RaiseOpened();
		}

		public abstract void SetProvisionedSchemaVersion(SchemaVersion schemaVersion);

		public void Update(SchemaVersion maxVersionToUpdateTo)
		{
			UpdateSchema(maxVersionToUpdateTo);
		}

		public void Update()
		{
			UpdateSchema((SchemaVersion)null);
		}

		protected abstract void CloseDatabase();

		protected abstract SchemaUpdateList GetAvailableUpdates();

		protected virtual void RaiseRecordDeleted()
		{
			if (RecordDeleted != null)
			{
				RecordDeleted(this, EventArgs.Empty);
			}
		}

		protected virtual void RaiseRecordUpdated()
		{
			if (RecordUpdated != null)
			{
				RecordUpdated(this, EventArgs.Empty);
			}
		}

		protected virtual void RaiseUpgradeCompleted()
		{
			if (UpgradeCompleted != null)
			{
				UpgradeCompleted(this, EventArgs.Empty);
			}
		}

		protected abstract void OpenDatabase();

		protected override void DisposeManagedFields()
		{
			var kvs = KeyValueStore as IDisposable;
			if (kvs != null)
			{
				kvs.Dispose();
			}

			Close();

			base.DisposeManagedFields();
		}

		protected abstract void SetSchemaVersion(SchemaVersion schemaVersion);

		private IList<SchemaUpdate> GetUpdatePath()
		{
			// A database with no stored version is treated as version 1.0, so the update path is
			// taken from the start.
			var currentVersion = GetSchemaVersion() ?? new SchemaVersion(1, 0);

			var schemaUpdates = GetAvailableUpdates();
			if (schemaUpdates == null)
			{
				return new List<SchemaUpdate>();
			}

			return schemaUpdates.GetUpdatePath(currentVersion);
		}

		private void RaiseClosed()
		{
			if (Closed != null)
			{
				Closed(this, EventArgs.Empty);
			}
		}

		private void RaiseOpened()
		{
			if (Opened != null)
			{
				Opened(this, EventArgs.Empty);
			}
		}

		private void UpdateSchema(SchemaVersion maxVersionToUpdateTo)
		{
			var updatePath = GetUpdatePath();

			if (maxVersionToUpdateTo == null)
			{
				if (updatePath.Count == 0)
				{
					return;
				}

				// With no target given, the target becomes the version reached by the last step,
				// so the whole path is applied.
				maxVersionToUpdateTo = updatePath[updatePath.Count - 1].PostUpdateVersion;
			}

			try
			{
				foreach (var update in updatePath)
				{
					UpdateSchema(update);

					// If no step's post-update version equals the target, the loop runs to the end
					// and every step on the path is applied.
					if (update.PostUpdateVersion == maxVersionToUpdateTo)
					{
						break;
					}
				}

				if (UpgradeCompleted != null)
				{
					UpgradeCompleted(this, EventArgs.Empty);
				}
			}
			catch (Exception error)
			{
				// The instance is disposed before the exception leaves, so callers should not keep
				// using it after a failed update.
				Dispose();
				throw new SqlCeSchemaUpdateException("The update failed.", error);
			}
		}

		protected virtual void UpdateSchema(SchemaUpdate update)
		{
			var schema = update.GetSchema();
			LoadSchema(schema);

			var finalizer = update.GetPostSchemaUpdateFinalizer();
			if (finalizer != null)
			{
				finalizer.FinalizeSchemaUpdate(this);
			}

			// The version is written only after the schema load and the finalizer have both
			// returned. A step that throws therefore leaves the recorded version at the last step
			// that completed.
			SetSchemaVersion(update.PostUpdateVersion);
		}
	}
}
