/*
 * Builds an IArtsoftProvider for a given Device record.
 */
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Payment.Core.Application.Driver
{
    public interface IArtsoftProviderFactory
    {
        public IArtsoftProvider Create(Device device);
    }
}
