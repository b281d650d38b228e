/*
 * Makes sure ItemsCategories holds a row with ID 0 at startup. That ID-0 category is written with
 * system audit values and an empty name and description. The existence check and the insert run in
 * one transaction, so later startups find the row and skip the insert.
 */
using System.Linq;
using Common.Model;
using DbManager.DbOperatons;
using DbManager.Interfaces;


namespace DbManager
{
	public partial class DbManager : IDbOnStartup
	{
		#region Write
		void IDbOnStartup.SetCategory()
		{
			using (var db = new DatabaseEntities(readOnly: false, commandTimeout: 180))
			{
				executeTransaction(db, (transaction) =>
				{
					// Skips all work when ID 0 already exists, so running this on every startup
					// adds no duplicate row.
					if (!db.ItemsCategories.Any(t => t.ID == 0))
					{
						// ID is an identity column, so an explicit value of 0 can only be written
						// while IDENTITY_INSERT is on for this table.
						db.Database.ExecuteSqlCommand("SET IDENTITY_INSERT [dbo].[ItemsCategories] ON");
						// Stores an empty name and description, marks the row as a subcategory
						// with no main category, and fills the audit columns with 'System' and 0.
						db.Database.ExecuteSqlCommand(@"INSERT INTO [dbo].[ItemsCategories]
                                                                                       ([ID] 
		                                                                               ,[Category]
                                                                                       ,[IsSubCategory]
                                                                                       ,[MainCategory]
                                                                                       ,[Description]
                                                                                       ,[ImportAlias]
                                                                                       ,[CreatedBy]
                                                                                       ,[CreationDate]
                                                                                       ,[UpdateBy]
                                                                                       ,[UpdateDate])
                                                                                 VALUES
                                                                                       (0
		                                                                               ,''
                                                                                       ,1
                                                                                       ,null
                                                                                       ,''
                                                                                       ,0
                                                                                       ,'System'
                                                                                       ,0
                                                                                       ,'System'
                                                                                       ,0)");

						db.BatchSaveChanges();

						// SQL Server allows IDENTITY_INSERT on only one table per session, so it
						// is switched back off once the row is written.
						db.Database.ExecuteSqlCommand("SET IDENTITY_INSERT [dbo].[ItemsCategories] OFF");
					}
				});
			}
		}

		#endregion
	}
}
