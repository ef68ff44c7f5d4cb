// Stand-in for the back-office server's document service: the server can't be had on this machine.
// It answers from the documents and item costs that the caller puts in; the calls fail
// as the other services' do when ServiceClientFactory.IsServerAvailable is false.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Framework.Common;

namespace Brarovo.Data
{
    public static partial class ServiceClientFactory
    {
        /// <summary>
        /// Сервис документов.
        /// </summary>
        public static DocumentService DocumentService { get; } = new DocumentService();
    }

    /// <summary>
    /// Сервис документов сервера: сохранённые документы и себестоимости их позиций.
    /// </summary>
    public sealed class DocumentService
    {
        private readonly object sync = new object();
        private readonly Dictionary<Guid, AbstractDocument> documents = new Dictionary<Guid, AbstractDocument>();
        private readonly Dictionary<Guid, Dictionary<Guid, decimal>> itemsCosts = new Dictionary<Guid, Dictionary<Guid, decimal>>();

        /// <summary>
        /// Сохраняет документ с себестоимостями его позиций (по идентификаторам позиций).
        /// </summary>
        public void SaveDocument(AbstractDocument document, IDictionary<Guid, decimal> costs)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            lock (sync)
            {
                documents[document.Id] = document;
                itemsCosts[document.Id] = new Dictionary<Guid, decimal>(costs ?? new Dictionary<Guid, decimal>());
            }
        }

        /// <summary>
        /// Удаляет все документы.
        /// </summary>
        public void Clear()
        {
            lock (sync)
            {
                documents.Clear();
                itemsCosts.Clear();
            }
        }

        /// <summary>
        /// Документы данного типа с данными идентификаторами; ненайденных нет в ответе.
        /// </summary>
        public ServiceCall<List<AbstractDocument>> GetDocuments(DocumentType type, List<Guid> documentIds)
        {
            return new ServiceCall<List<AbstractDocument>>(() =>
            {
                lock (sync)
                {
                    return documentIds
                        .Select(id => documents.GetOrDefault(id))
                        .Where(document => document != null && document.DocumentType == type)
                        .ToList();
                }
            });
        }

        /// <summary>
        /// Себестоимости позиций данных документов по идентификаторам позиций.
        /// </summary>
        public ServiceCall<Dictionary<Guid, decimal>> GetDocumentsItemsCosts(List<Guid> documentIds)
        {
            return new ServiceCall<Dictionary<Guid, decimal>>(() =>
            {
                lock (sync)
                {
                    var result = new Dictionary<Guid, decimal>();
                    foreach (var costs in documentIds.Select(id => itemsCosts.GetOrDefault(id)).Where(costs => costs != null))
                    {
                        foreach (var cost in costs)
                            result[cost.Key] = cost.Value;
                    }
                    return result;
                }
            });
        }
    }
}
