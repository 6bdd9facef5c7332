/*
 * Exercises the full life of a manager through ManagerRepository: creation with hashed password
 * and restaurant links, existence checks, paged counts filtered by brand and restaurant, link
 * replacement on update and soft deletion. All steps share one context and three freshly seeded
 * restaurants, and the counts show that each restaurant has its own brand.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Manager.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class ManagerTests(DbFixture fixture)
{
    [Fact]
    public async Task ManagerIsCreatedUpdatedListedAndDeletedWithItsLinks()
    {
        await using var context = fixture.CreateContext();
        // Three restaurants are seeded; the counts below show they are under separate brands,
        // which keeps the brand filter results to 0 or 1.
        var (a, b, c) = (await Seed.RestaurantAsync(context), await Seed.RestaurantAsync(context), await Seed.RestaurantAsync(context));
        var repo = new ManagerRepository(context);
        var userId = Guid.NewGuid();
        var name = "m" + userId;

        var created = await repo.CreateManagerAsync(new AdminManagerCreateModel
            { UserId = userId, Username = name, Password = "secret", FirstName = "F", Restaurants = [a.Id, b.Id] });
        Assert.True(Hasher.VerifyHashedPassword(created.Password, "secret"));
        Assert.False(Hasher.VerifyHashedPassword(created.Password, "Secret"));
        // The two-argument check matches on either the user id or the username, so a different
        // name with the same user id is found, and so is the same name with a new user id.
        Assert.True(await repo.IsManagerExistAsync(userId, "other"));
        Assert.True(await repo.IsManagerExistAsync(Guid.NewGuid(), name));
        Assert.True(await repo.IsManagerExistAsync(name));

        async Task<int> Count(Guid? brandId, Guid? restaurantId) => (await repo.GetManagersAsync(new AdminManagerPageFilter
            { BrandId = brandId, RestaurantId = restaurantId, Page = 1, Count = 10 })).Total;
        // Linked to a and b: b's brand gives 1, a's brand restricted to a gives 1, and c's brand
        // has no manager yet.
        Assert.Equal((1, 1, 0), (await Count(b.BrandId, null), await Count(a.BrandId, a.Id), await Count(c.BrandId, null)));

        // Two updates in a row: first the links move from a,b to a,c, then to b,c. This makes one
        // restaurant leave and later come back.
        foreach (var ids in new[] { new[] { a.Id, c.Id }, [b.Id, c.Id] })
        {
            await repo.UpdateManagerAsync((await repo.GetManagerAsync(created.Id, true))!, new AdminManagerUpdateModel
                { Username = name, Password = "new", FirstName = "G", Restaurants = [.. ids] });
        }

        var manager = (await repo.GetManagerAsync(created.Id, true))!;
        Assert.True(Hasher.VerifyHashedPassword(manager.Password, "new"));
        Assert.Equal("G", manager.FirstName);
        Assert.Equal(new[] { b.Id, c.Id }.Order(), manager.RestaurantManagers.Where(x => !x.IsDeleted).Select(x => x.RestaurantId).Order());
        // Only three link rows exist for four link changes. After the first update the rows are a,
        // b (deleted) and c; the second update deletes a and revives b's row instead of adding a
        // fourth.
        Assert.Equal(3, manager.RestaurantManagers.Count);
        Assert.Equal((0, 1), (await Count(null, a.Id), await Count(null, c.Id)));
        // Brand counts see only live links: a's brand drops to 0 after a's link is deleted.
        Assert.Equal((0, 1, 1), (await Count(a.BrandId, null), await Count(b.BrandId, b.Id), await Count(c.BrandId, null)));

        // Deletion is soft. Lookups and the username check no longer find the manager, but the
        // link rows stay in the table, all flagged deleted.
        Assert.True(await repo.DeleteManagerAsync(manager));
        Assert.Null(await repo.GetManagerAsync(created.Id, false));
        Assert.False(await repo.IsManagerExistAsync(name));
        Assert.True(await context.RestaurantManager.Where(x => x.ManagerId == created.Id).AllAsync(x => x.IsDeleted));
    }
}
