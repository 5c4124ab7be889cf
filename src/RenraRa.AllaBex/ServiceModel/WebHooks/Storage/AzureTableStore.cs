/*
 * Stores objects of any class T as Azure Table rows by wrapping them in TableEntityAdapter, with
 * partition and row keys given by the caller. Reads return null when a row is absent, and queries
 * follow continuation tokens until every segment is loaded. Only saving creates the table when it
 * is missing.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.WebHooks.Storage;

internal class AzureTableStore<T> where T : class
{
	private readonly CloudTable table;
	public string TableName { get; }

	public AzureTableStore(string connectionString, string tableName)
	{
		TableName = tableName;
		table = CloudStorageAccount.Parse(connectionString).CreateCloudTableClient().GetTableReference(TableName);
	}

	public async Task DeleteAsync(string partitionKey, string rowKey)
	{
		// A delete needs the stored entity with its ETag, so the row is read first; an absent row
		// makes the delete a no-op.
		TableOperation tableOperation = TableOperation.Retrieve<TableEntityAdapter<T>>(partitionKey, rowKey);
		TableResult tableResult = await table.ExecuteAsync(tableOperation);
		if (tableResult.Result != null)
		{
			tableOperation = TableOperation.Delete(tableResult.Result as ITableEntity);
			await table.ExecuteAsync(tableOperation);
		}
	}

	public async Task<T> GetAsync(string partitionKey, string rowKey)
	{
		TableOperation tableOperation = TableOperation.Retrieve<TableEntityAdapter<T>>(partitionKey, rowKey);
		TableResult tableResult = await table.ExecuteAsync(tableOperation);
		// Null when no row has these keys.
		return (tableResult.Result as TableEntityAdapter<T>)?.OriginalEntity;
	}

	public async Task<IEnumerable<T>> GetAllAsync()
	{
		TableQuery<TableEntityAdapter<T>> query = new TableQuery<TableEntityAdapter<T>>();
		return await ExecuteQueryAsync(query);
	}

	public async Task<IEnumerable<T>> GetAllAsync(string partitionName)
	{
		TableQuery<TableEntityAdapter<T>> tableQuery = new TableQuery<TableEntityAdapter<T>>();
		// Builds a filter of the form PartitionKey eq 'value'.
		string filterCondition = TableQuery.GenerateFilterCondition("PartitionKey", "eq", partitionName);
		tableQuery.Where(filterCondition);
		return await ExecuteQueryAsync(tableQuery);
	}

	public async Task<IEnumerable<T>> ExecuteQueryAsync(TableQuery<TableEntityAdapter<T>> query)
	{
		TableContinuationToken continuationToken = null;
		List<T> results = new List<T>();
		// Results arrive in segments, and a null token marks the last one; all rows are held in
		// memory before returning.
		do
		{
			TableQuerySegment<TableEntityAdapter<T>> tableQuerySegment = await table.ExecuteQuerySegmentedAsync(query, continuationToken);
			foreach (TableEntityAdapter<T> item in tableQuerySegment.Results)
			{
				results.Add(item.OriginalEntity);
			}
			continuationToken = tableQuerySegment.ContinuationToken;
		}
		while (continuationToken != null);
		return results;
	}

	public async Task SaveAsync(string partitionKey, string rowKey, T item)
	{
		if (!(await table.ExistsAsync()))
		{
			await table.CreateAsync();
		}
		TableEntityAdapter<T> entity = new TableEntityAdapter<T>(item, partitionKey, rowKey);
		// InsertOrReplace overwrites any row with the same keys, so saving twice under one key
		// keeps only the last item.
		TableOperation tableOperation = TableOperation.InsertOrReplace(entity);
		await table.ExecuteAsync(tableOperation);
	}
}
