using System;
using System.Threading;
using Talnelio.Common.Commands;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Responsible for creating a new property set.
    /// </summary>
    public class CreatePropertySetCommand : Command
    {
        private InfoItemPropertySet _newPropertySet;
        private readonly InfoStore _infoStore;
        private readonly int _compositeType;

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="infoStore">The info store to create the property set in</param>
        /// <param name="compositeType">The composite type of the property set</param>
        public CreatePropertySetCommand(InfoStore infoStore, int compositeType)
        {
            if (infoStore == null)
                throw new ArgumentNullException("infoStore");
            _infoStore = infoStore;
            _compositeType = compositeType;
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }


        /// <summary>
        /// Is enabled only if the info store allows modifications.
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get { return _infoStore.AllowsModifications; }
        }

        /// <summary>
        /// Runs the concrete execution of the command.
        /// </summary>
        /// <returns></returns>
        protected override bool ConcreteExecute()
        {
            // The default cookie is passed to the release call in the finally block.
            LockCookie cookie = new LockCookie();
            try
            {
                // A timeout of -1 waits indefinitely. The name is generated and the set created
                // under the same write lock, so two concurrent commands cannot take the same name.
                cookie = _infoStore.PropertySetsRWLock.AcquireOrUpgradeToWriterLock(-1);

                // get a new property set name for the info store
                string name = _infoStore.NewPropertySetName(_compositeType);

                _newPropertySet = _infoStore.CreateMinimalPropertySet(name, " ", _infoStore, _compositeType);
            }
            catch
            {
                // Any failure returns false and leaves NewPropertySet unchanged.
                return false;
            }
            finally
            {
                _infoStore.PropertySetsRWLock.ReleaseOrDowngradeFromWriterLock(ref cookie);
            }

            return true;
        }


        /// <summary>
        /// Provides access to the new property set
        /// </summary>
        public InfoItemPropertySet NewPropertySet
        {
            // This is null until ConcreteExecute succeeds.
            get { return _newPropertySet; }
        }
    }
}
