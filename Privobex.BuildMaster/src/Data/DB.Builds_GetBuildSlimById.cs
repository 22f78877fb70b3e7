namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// The build's slim row, read through <see cref="Builds_GetBuildById"/>; null when there is no such build.
        /// </summary>
        public static Tables.Builds_Slim Builds_GetBuildSlimById(int? Build_Id)
        {
            var build = Builds_GetBuildById(Build_Id);
            return build == null ? null : new Tables.Builds_Slim
            {
                Application_Id = build.Application_Id,
                Build_Id = build.Build_Id,
                CreatedOn_Date = build.CreatedOn_Date,
                Pipeline_Name = build.Pipeline_Name,
                Release_Id = build.Release_Id
            };
        }
    }
}
