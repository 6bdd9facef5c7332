/*
 * Runs one brand through create, paged search, title and existence checks, update and delete. A
 * random key in every title keeps counts and searches free of other tests' rows.
 */
using telmeRex.Models.Brand.Admin;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class BrandTests(DbFixture fixture)
{
    [Fact]
    public async Task BrandsAreListedCheckedUpdatedAndSoftDeleted()
    {
        await using var context = fixture.CreateContext();
        var repo = new BrandRepository(context);
        var key = Guid.NewGuid().ToString("N");

        var brand = await repo.CreateBrandAsync(new AdminBrandCreate { Title = "Pizza " + key });
        await repo.CreateBrandAsync(new AdminBrandCreate { Title = "Sushi " + key });

        // Search ignores case: the upper-cased title still finds the brand, one item per page.
        var page = await repo.GetBrandsAsync(1, 1, "PIZZA " + key.ToUpper());
        Assert.Equal(brand.Id, Assert.Single(page.Items).Id);
        // Page 2 with size 1 over both keyed brands reports a total of 2 and holds one item.
        var second = await repo.GetBrandsAsync(2, 1, key);
        Assert.Equal((2, 1), (second.Total, second.Items.Count()));

        Assert.True(await repo.IsBrandTitleExistAsync("pizza " + key, null));
        // Passing the brand's own id excludes it, so its own title is not treated as a clash.
        Assert.False(await repo.IsBrandTitleExistAsync("pizza " + key, brand.Id));
        Assert.True(await repo.IsBrandExistAsync(brand.Id));
        // A brand whose only restaurant is deleted counts as having no live restaurants; adding a
        // live one flips the check.
        await Seed.RestaurantAsync(context, x => { x.Brand = brand; x.IsDeleted = true; });
        Assert.False(await repo.IsBrandHasNotDeletedRestaurantsAsync(brand.Id));
        await Seed.RestaurantAsync(context, x => x.Brand = brand);
        Assert.True(await repo.IsBrandHasNotDeletedRestaurantsAsync(brand.Id));

        var tracked = (await repo.GetBrandAsync(brand.Id, tracking: true))!;
        await repo.UpdateBrandAsync(tracked, new AdminBrandCreate { Title = "Pasta " + key });
        Assert.Equal("Pasta " + key, (await repo.GetBrandAsync(brand.Id))!.Title);

        // After deletion the brand neither loads nor exists, and the keyed search total drops to
        // 1.
        Assert.True(await repo.DeleteBrandAsync(tracked));
        Assert.Null(await repo.GetBrandAsync(brand.Id));
        Assert.False(await repo.IsBrandExistAsync(brand.Id));
        Assert.Equal(1, (await repo.GetBrandsAsync(1, 10, key)).Total);
    }
}
