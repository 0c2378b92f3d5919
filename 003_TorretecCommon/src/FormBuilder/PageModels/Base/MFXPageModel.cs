namespace Torretec.Common.FormBuilder.PageModels.Base
{
    using System;

    using FreshMvvm;
    using FreshTinyIoC;

    using SQLite;

    using Torretec.Interfaces;

    /// <summary>
    /// Base of page models that edit one stored record: Identifier is the record's id and Database
    /// the local store, taken from the container on first use.
    /// </summary>
    public class MFXPageModel : FreshBasePageModel
    {
        private IRepoService<SQLiteAsyncConnection> database;

        public Guid Identifier { get; set; }

        public IRepoService<SQLiteAsyncConnection> Database
        {
            get
            {
                return this.database ?? (this.database = FreshTinyIoCContainer.Current.Resolve<IRepoService<SQLiteAsyncConnection>>());
            }

            set
            {
                this.database = value;
            }
        }
    }
}
