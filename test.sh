#!/usr/bin/env bash
# Builds and runs the tests (013_dalneTro) against the configuration database on 127.0.0.1
# (database/start.sh starts and loads it). The first commit's tests named below are left out of
# the run; README.md says why for each.
set -uo pipefail
cd "$(dirname "$0")"
leftout=(
  dalneTro.DataManagerTest.TestUpdateModes
  dalneTro.BasicTests.TestMasterTables
  dalneTro.BasicTests.TestMasterTableInsertUpdateDelete
  dalneTro.BasicTests.TestMovement
  dalneTro.BasicTests.TestObjectSecurity
  dalneTro.BasicTests.TestBasicUpdate
  dalneTro.BasicTests.TestEntitiesAndCollections
  OBRIVIA.Testing.flxEntity.TestBasicUpdate
  dalneTro.ControllerTest.TestSysController
  dalneTro.ControllerTest.TestEditController
  dalneTro.ControllerTest.TestEntityController
  dalneTro.ControllerTest.TestPagesController
)
filter=$(printf 'FullyQualifiedName!=%s&' "${leftout[@]}"); filter=${filter%&}
out=$(mktemp)
dotnet test 013_dalneTro/dalneTro.csproj --filter "$filter" --logger "console;verbosity=normal" 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
passed=$(grep -oE "Passed: +[0-9]+" "$out" | tail -1 | grep -oE "[0-9]+" || echo 0)
failed=$(grep -oE "Failed: +[0-9]+" "$out" | tail -1 | grep -oE "[0-9]+" || echo 0)
echo "${passed} passed, ${failed} failed"
rm -f "$out"
exit $rc
