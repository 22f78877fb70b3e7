using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older Builds_GetPromotion, by application, release and build number and an environment: the
/// build's promotions to the stages of its pipeline that deploy to that environment (every promotion
/// when the environment is null), latest first, with the names the older pages show.
/// </summary>
public sealed class Builds_GetPromotionOfEnvironment(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id)
{
    public IList<Promotion> Execute()
    {
        var build = DB.Builds_GetBuild(Application_Id, Release_Number, Build_Number);
        if (build == null)
            return [];

        var environmentName = Environment_Id == null ? null : DB.Environments_GetEnvironment(Environment_Id).Environments_Extended.FirstOrDefault()?.Environment_Name;
        if (Environment_Id != null && environmentName == null)
            return [];

        var stageNames = new HashSet<string>(
            (new DataModels.BuildModel(build).Pipeline?.Stages ?? [])
                .Where(s => s.Targets.Any(t => string.Equals(t.EnvironmentName, environmentName, StringComparison.OrdinalIgnoreCase)))
                .Select(s => s.Name),
            StringComparer.OrdinalIgnoreCase);

        return DB.Builds_GetPromotions(build.Build_Id)
            .Where(p => Environment_Id == null || stageNames.Contains(p.PipelineStage_Name))
            .OrderByDescending(p => p.Promoted_Date)
            .Select(p => new Promotion
            {
                Promotion_Id = p.Promotion_Id,
                Build_Id = build.Build_Id,
                Application_Id = build.Application_Id,
                Application_Name = build.Application_Name,
                Release_Number = build.Release_Number,
                Release_Name = build.Release_Name,
                Build_Number = build.Build_Number,
                PipelineStage_Name = p.PipelineStage_Name,
                Environment_Id = Environment_Id,
                Environment_Name = environmentName,
                PromotionStatus_Name = p.PromotionStatus_Name,
                Promoted_Date = p.Promoted_Date,
                PromotedBy_Name = p.PromotedBy_Name,
                Forced_Indicator = p.Forced_Indicator,
                Comments_Text = p.Comments_Text,
                StatusOverridden_Date = p.StatusOverridden_Date,
                StatusOverriddenBy_User_Name = p.StatusOverriddenBy_User_Name,
                StatusOverriddenReason_Text = p.StatusOverriddenReason_Text
            })
            .ToList();
    }
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());

    /// <summary>A promotion of the build, as the older pages read it.</summary>
    public sealed class Promotion
    {
        public int Promotion_Id { get; set; }
        public int Build_Id { get; set; }
        public int Application_Id { get; set; }
        public string Application_Name { get; set; }
        public string Release_Number { get; set; }
        public string Release_Name { get; set; }
        public string Build_Number { get; set; }
        public string PipelineStage_Name { get; set; }
        public int? Environment_Id { get; set; }
        public string Environment_Name { get; set; }
        public string PromotionStatus_Name { get; set; }
        public DateTime Promoted_Date { get; set; }
        public string PromotedBy_Name { get; set; }
        public YNIndicator Forced_Indicator { get; set; }
        public string Comments_Text { get; set; }
        public DateTime? StatusOverridden_Date { get; set; }
        public string StatusOverriddenBy_User_Name { get; set; }
        public string StatusOverriddenReason_Text { get; set; }
    }
}
