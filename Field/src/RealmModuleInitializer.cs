/*
 * Adds the key-value cache entry and the latest-task entry to Realm's default schema types.
 */
using System;
using System.Runtime.CompilerServices;
using Realms;
using Realms.Schema;
using Common.Caching;
using Field;
using Field.Caching;

internal class RealmModuleInitializer
{
	public static void Initialize()
	{
		RealmSchema.AddDefaultTypes(new Type[] { typeof(Common.Caching.RealmCacheBase.KeyValueEntry), typeof(Field.Caching.LatestTaskEntry), });
	}
}
