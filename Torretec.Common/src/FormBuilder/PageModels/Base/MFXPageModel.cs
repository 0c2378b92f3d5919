namespace Torretec.Common.FormBuilder.PageModels.Base
{
    using System;
    using System.Threading.Tasks;

    using FreshMvvm;
    using FreshTinyIoC;

    using SQLite;

    using Torretec.Interfaces;

    /// <summary>
    /// Base of page models that edit one stored record: Identifier is the record's id, Database the
    /// local store and Shell the app shell, both taken from the container on first use. The record
    /// is loaded by SetupLoadCustomDataAsync each time the page appears.
    /// </summary>
    public class MFXPageModel : FreshBasePageModel
    {
        private IRepoService<SQLiteAsyncConnection> database;
        private IShellMasterDetailContainer shell;

        public IShellMasterDetailContainer Shell
        {
            get
            {
                return this.shell ?? (this.shell = FreshTinyIoCContainer.Current.Resolve<IShellMasterDetailContainer>());
            }

            set
            {
                this.shell = value;
            }
        }

        /// <summary>
        /// Override to load the page's record; the base loads nothing.
        /// </summary>
        public virtual Task<bool> SetupLoadCustomDataAsync(object currentItem = null)
        {
            return Task.FromResult(true);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            await SetupLoadCustomDataAsync();
        }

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
