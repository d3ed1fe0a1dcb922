#!/usr/bin/env bash
# Builds and runs the tests (013_dalneTro). The first commit's tests that need the configuration
# database (BasicTests, DataManagerTest, galriTia, flxEntity, ControllerTest) are left out by name until the
# database lands; see README.md.
set -uo pipefail
cd "$(dirname "$0")"
filter="FullyQualifiedName!~OBRIVIA.Testing.flxEntity&FullyQualifiedName!~dalneTro.BasicTests&FullyQualifiedName!~dalneTro.DataManagerTest&FullyQualifiedName!~OBRIVIA.Testing.galriTia&FullyQualifiedName!~dalneTro.ControllerTest"
out=$(mktemp)
dotnet test 013_dalneTro/dalneTro.csproj --filter "$filter" --logger "console;verbosity=normal" 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
passed=$(grep -oE "Passed: +[0-9]+" "$out" | tail -1 | grep -oE "[0-9]+" || echo 0)
failed=$(grep -oE "Failed: +[0-9]+" "$out" | tail -1 | grep -oE "[0-9]+" || echo 0)
echo "${passed} passed, ${failed} failed"
rm -f "$out"
exit $rc
